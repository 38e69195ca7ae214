/*
 * Tracks a call transfer between two conversations and, after a one-shot 3-second timer, ends any
 * delayed provider call that is still pending. The constructor starts the timer. callDisconnected
 * clears whichever side has hung up. When the timer fires, the handler checks whether either side
 * is still live, may end the delayed session, and always clears the manager's ActiveTransfer.
 * CleanUp detaches the handler so a later elapse has no effect.
 */
using System;
using System.Threading;
using Framework;

namespace Framework
{


    /// <summary>
    /// Tracks a transfer from one conversation to another.
    /// </summary>
    internal class AddinTransfer
        : ITransfer
    {
        #region Constants
        private const string LOGTAG = "AddinTransfer: ";
        #endregion //Constants

        #region Members

        private IConversation fromConversation;
        private IConversation toConversation;
        /// <summary>
        /// Interval in milliseconds; with AutoReset set to false below, it fires once, 3 seconds
        /// after construction.
        /// </summary>
        private System.Timers.Timer transferJoinTimer = new System.Timers.Timer(3000);
        
        private IConversationManager myAddinConversationManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IBootstrapper myBootstrapper;
        private ICallEventHandler myCallEventHandler;

        #endregion //Members

        #region Constructor

        public AddinTransfer(IBootstrapper bootstrapper, IConversation fromConversation, IConversation toConversation)
        {

            myBootstrapper = bootstrapper;
            myAddinConversationManager = myBootstrapper.ConversationManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myCallEventHandler = myBootstrapper.CallEventHandler;
            this.fromConversation = fromConversation;
            this.toConversation = toConversation;

            transferJoinTimer.AutoReset = false;
            transferJoinTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            // Elapsed is raised on a thread-pool thread, so the handler can run at the same time
            // as callDisconnected.
            transferJoinTimer.Start();
            
        }

        #endregion //Constructor
        #region Methods

        /// <summary>
        /// Compares by reference; a conversation that is both sides clears both.
        /// </summary>
        public void callDisconnected(IConversation disconnectedConversation)
        {
            if (disconnectedConversation == fromConversation)
            {
                fromConversation = null;
            }

            if (disconnectedConversation == toConversation)
            {
                toConversation = null;
            }           
        }

        #region Event Handlers
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // A side already cleared by callDisconnected is logged as "null".
            Logger.Debug(LOGTAG + "Timer popped for transfer of session "
               + ((fromConversation == null) ? "null" : fromConversation.SessionID)
               + " to session " + ((toConversation == null) ? "null" : toConversation.SessionID));
           

            // If the transferee unexpectedly disconnects during the transfer setup, handle by deleting the delayed transfer call
            if (fromConversation != null && fromConversation.State != "disconnected" 
                || (toConversation != null && toConversation.State != "disconnected"))
            {

                // Reached when either side is non-null and not "disconnected"; the delayed call is
                // ended only if it exists and the preferred provider is enabled and in service.
                if (myAddinConversationManager.DelayedSessionId != null && myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    myPreferredDeviceManager.GetPreferredProvider().EndCall(myAddinConversationManager.DelayedSessionId);
                }
            }
            // Runs on every timer pop, whether or not a call was ended.
            myAddinConversationManager.ActiveTransfer = null;
        }

        #endregion //Event Handlers

        public void CleanUp()
        {
            // Stop waiting for initial call timer to pop
            if (transferJoinTimer != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in the constructor; the timer itself keeps running.
                transferJoinTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimedEvent);
            }
        }


        #endregion //Methods
    }

}
