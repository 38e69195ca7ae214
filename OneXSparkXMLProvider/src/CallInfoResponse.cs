/*
 * Watches one call connection for a short time after it is created. The constructor starts a
 * System.Timers.Timer for timeToWait milliseconds. HandleEvent receives state codes for the
 * connection: a code of -1 stops the timer if it is running and reports the connection to the
 * EC500 manager through ThisIsAnEC500Call, while any other code only stops the timer. When the
 * timer elapses it also just stops itself. Every path runs under callInfoResponseLock, because the
 * Elapsed handler runs on a thread-pool thread while HandleEvent is called from other threads.
 */
using System.Collections.Generic;
using System.Timers;
using Framework;

namespace OneXSparkXMLProvider
{
    internal class CallInfoResponse
    {
        #region Variables 

        private const string LOGTAG = "CallInfoResponse: ";

        internal string connectionId; 
        /// <summary>
        /// System.Timers.Timer repeats by default (AutoReset is true), so OnTimerEvent is what
        /// keeps it to a single firing.
        /// </summary>
        private Timer waitTimer = new Timer();
        private IEC500Manager myEC500EventHandler;
        private CallSessionInformationListManger myCallSessionInformationListManger;
        private IList<BaseMessage> eventQueue = new List<BaseMessage>();
        private object callInfoResponseLock = new object();

        #endregion

        #region Constructor/Destructor 
        internal CallInfoResponse(string connectionId, int timeToWait, CallSessionInformationListManger callSessionInformationListManger, IEC500Manager ec500Manager)
        {
            this.connectionId = connectionId;
            this.myCallSessionInformationListManger = callSessionInformationListManger; 
            myEC500EventHandler = ec500Manager;

            waitTimer.Elapsed += new ElapsedEventHandler(this.OnTimerEvent);
            // Interval is in milliseconds and must be greater than zero, so a timeToWait of 0 or
            // less makes this setter throw ArgumentException.
            waitTimer.Interval = timeToWait;
            waitTimer.Enabled = true;
        } 

        #endregion

        #region Private Methods 

        /// <summary>
        /// Runs on a thread-pool thread once timeToWait has passed. It stops the timer so that it
        /// does not fire again.
        /// </summary>
        private void OnTimerEvent(object sender, System.EventArgs e)
        {
            lock (callInfoResponseLock)
            {
                if (waitTimer.Enabled)
                {
                    StopTimerRunning();
                }
            }
        }

        /// <summary>
        /// A state of -1 is the only one that causes an EC500 report. Every other state, for
        /// example Ringing, only cancels the wait.
        /// </summary>
        internal void HandleEvent(int connectionState)
        {
            lock (callInfoResponseLock)
            {
                if (connectionState.Equals(-1))
                {
                    HandleStateChangeToUnknown();
                }
                // handle all the other states that require a reset of timer 
                // other state Ringing, Routed, Proceeding etc..                 
                else
                {
                    StopTimerRunning();
                }
            }
        }

        /// <summary>
        /// The report is made whether or not the timer is still running, so a -1 that arrives after
        /// the timer has elapsed is still reported.
        /// </summary>
        private void HandleStateChangeToUnknown()
        {
            Logger.Debug(LOGTAG + "EC500 HandleStateChangeToUnknown for  " + connectionId);

            if (waitTimer.Enabled)
            {
                waitTimer.Enabled = false;
                waitTimer.Stop();
            }
            
            myEC500EventHandler.ThisIsAnEC500Call(connectionId);
        }

        private void StopTimerRunning()
        {
            if (waitTimer.Enabled)
            {
                waitTimer.Enabled = false;
                waitTimer.Stop();
            }
        }

        #endregion 
    }
}
