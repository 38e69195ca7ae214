/*
 * WCF service class that receives call and conference requests over the named pipe, logs each one
 * and passes it to the manager in the static property. While that property is still null, the
 * request is only logged and dropped.
 */
using System.ServiceModel;

namespace ExtRequestFramework
{
    public class CommunicatorReq : ICommunicatorReq
    {
        private const string LOGTAG = "CommunicatorReq: ";
        /// <summary>
        /// ExtRequestManager.Initialize assigns this. It is static because WCF creates the service
        /// instances itself, so this property is the only way they reach the manager.
        /// </summary>
        public static ExtRequestManager MyExtRequestManager { private get; set; }

        public void MakeCall(string calledParty)
        {
            Framework.Logger.UpdateLogFile(LOGTAG + "WCF MakeCall request to " + calledParty);
            if (MyExtRequestManager != null)
            {
                MyExtRequestManager.MakeCall(calledParty);
            }
            else
            {
                Framework.Logger.UpdateLogFile(LOGTAG + "Unable to handle MakeCall request - ExtRequestManager not initialized");
            }
        }

        public void MakeConferenceCall(string calledParty, string dtmf)
        {
            Framework.Logger.UpdateLogFile(LOGTAG + "WCF MakeConferenceCall request to call " + calledParty + " and play " + dtmf);
            if (MyExtRequestManager != null)
            {
                MyExtRequestManager.MakeConferenceCall(calledParty, dtmf);
            }
            else
            {
                Framework.Logger.UpdateLogFile(LOGTAG + "Unable to handle MakeConferenceCall request - ExtRequestManager not initialized");
            }
        }
    }
}
