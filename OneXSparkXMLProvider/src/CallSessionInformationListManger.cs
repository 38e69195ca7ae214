/*
 * Tracks pending call-information responses by connection id. CallInfoResponseEvent builds a
 * CallInfoResponse, handing it this manager and the EC500 manager, and registers it. Later
 * connection-state changes reach that response through HandleEvent. Lookups and additions lock the
 * dictionary's SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Framework;

namespace OneXSparkXMLProvider
{
    class CallSessionInformationListManger
    {
        private const string LOGTAG = "CallSessionInformationListManger: ";

        /// <summary>
        /// Keyed by connection id and holding at most one response per id, the first one
        /// registered.
        /// </summary>
        private Dictionary<string, CallInfoResponse> callInfoResponses;
        private SparkXMLEventHandler myEventHandler;

        internal CallSessionInformationListManger(SparkXMLEventHandler eventHandler)
        {
            callInfoResponses = new Dictionary<string, CallInfoResponse>();
            myEventHandler = eventHandler;
        }

        internal void CallInfoResponseEvent(string connectionId, int timeToWait, IEC500Manager ec500Manager)
        {
            CallInfoResponse callInfoResponse = new CallInfoResponse(connectionId, timeToWait, this, ec500Manager);
            AddCallInfoResponse(callInfoResponse);
        }

        internal bool IsLookingForStateChangesOnThisConnectionId(string connectionId)
        {
            lock (((ICollection)callInfoResponses).SyncRoot)
            {
                // A null or empty id is answered false before the lookup, so ContainsKey never
                // sees a null key.
                if (!string.IsNullOrEmpty(connectionId) && callInfoResponses.ContainsKey(connectionId))
                {
                    return true;
                }
                return false;
            }
        }

        internal bool HandleEvent(string connectionId, int connectionState)
        {
            // Returns false when no response is registered for the id, so the caller can tell
            // whether the state was consumed.
            if (callInfoResponses.ContainsKey(connectionId))
            {
                callInfoResponses[connectionId].HandleEvent(connectionState);
                return true;
            }
            return false;
        }

        private void AddCallInfoResponse(CallInfoResponse callInfoResponse)
        {
            lock (((ICollection)callInfoResponses).SyncRoot)
            {
                // A second registration for an id already present is dropped, so the earlier
                // response keeps receiving events.
                if (!callInfoResponses.ContainsKey(callInfoResponse.connectionId))
                {
                    try
                    {
                        callInfoResponses.Add(callInfoResponse.connectionId, callInfoResponse);
                    }
                    catch (Exception e)
                    {
                        // A failed add is only logged, and the response then goes untracked.
                        Logger.Debug(LOGTAG + "AddCallInfoResponse exception ",e);
                    }
                }
            }
        }

    }
}
