/*
 * Keeps call-forwarding state and sends forwarding requests to the preferred provider, branching
 * by provider type. The "rest" and "iporest" types set forwarding directly and return the
 * provider's status. The "cm323" and "cm323sc" types instead start a one-shot 20-second timer, and
 * when it expires a delayed conversation session may be ended. The constructor only stores the
 * bootstrapper, so Initialize must run first to fetch the other managers and wire up the timer.
 * Provider events reach the option pane through the WPF dispatcher, and the Get methods refresh
 * the enabled and available flags from the provider's replies.
 */
using System;
using Microsoft.Win32;
using System.Threading;

namespace Framework
{
    public class CallForwardingManager : ICallForwardingManager, IManageable
    {
        private const String LOGTAG = "CallForwardingManager: ";

        private IConfigurationDataManager myConfigurationDataManager;
        private IUserOptionsPaneManager myUserOptionsPaneManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IContactManager myContactManager;
        private IBootstrapper myBootstrapper;

        /// <summary>
        /// Set by GetSparkCallForwarding and GetCallForwarding, and writable through the
        /// CallForwardingEnabled property.
        /// </summary>
        private bool callForwardingEnabled;
        /// <summary>
        /// Set by GetSparkCallForwarding and GetRESTCallForwarding to record whether the provider
        /// gave a usable forwarding answer.
        /// </summary>
        private bool callForwardingAvailable;
        private Tel sparkForwardedNumber = Tel.EMPTY;

        /* timer for expiration to invalidate the forwarding number and time to complete setCallFowarding() */
        private System.Timers.Timer forwardingSuccessTimer = new System.Timers.Timer(20000);

        /// <summary>
        /// The manager fields stay null until Initialize runs, so every other member depends on
        /// Initialize having been called.
        /// </summary>
        public CallForwardingManager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
        }


        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");

            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myUserOptionsPaneManager = myBootstrapper.UserOptionsPaneManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myContactManager = myBootstrapper.ContactManager;

            sparkForwardedNumber = Tel.EMPTY;

            // With AutoReset false, the 20,000 ms timer fires once per Start.
            forwardingSuccessTimer.AutoReset = false;
            forwardingSuccessTimer.Stop();
            // The handler is added on every call, so calling Initialize twice would make each
            // expiry run OnTimedEvent twice.
            forwardingSuccessTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);

        }



        /// <summary>
        /// Enabling and disabling do nothing and always report success.
        /// </summary>
        public bool Enable()
        {
            return true;
        }


        public bool Disable()
        {
            return true;
        }

        public void HandleCallForwardingEvent(CallForwardingEventArgs e)
        {
            // Does not need to verify provider StateInService as this is called after CallForwarding status has been determined
            if (this.myPreferredDeviceManager.ProviderEnabledSuccessfully)
            {
                // BeginInvoke queues the handler at Send priority on the WPF dispatcher and
                // returns at once, so the option pane is updated on the UI thread. If the provider
                // did not enable successfully, the event is dropped.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new System.Action(
                    () => { this.CallFwdEventHandler(e); }));
            }
        }

        /// <summary>
        /// Refreshes the event's own mode when it matches the active provider's device type; on a
        /// mismatch it refreshes "phone", but only under a "cm323sc" provider, and otherwise
        /// changes nothing. WaitToSet selects the set-call-forwarding variant of the update.
        /// </summary>
        public void CallFwdEventHandler(CallForwardingEventArgs e)
        {
            Logger.Debug("CallForwardingManager: -Start updating optionpane due to call forwarding event");
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals(e.Mode))
            {
                if (!e.WaitToSet)
                {
                    myUserOptionsPaneManager.updateOptionPane(e.Mode);
                }
                else
                {
                    myUserOptionsPaneManager.updateOptionPaneForSetCallFwd(e.Mode);
                }
            }
            else
            {
                if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323sc"))
                {
                    if (!e.WaitToSet)
                    {
                        myUserOptionsPaneManager.updateOptionPane("phone");
                    }
                    else
                    {
                        myUserOptionsPaneManager.updateOptionPaneForSetCallFwd("phone");
                    }
                }
            }
        }

        public Tel SparkForwardedNumber
        {
            get { return this.sparkForwardedNumber; }
            set { this.sparkForwardedNumber = value; }
        }

        public bool CallForwardingEnabled
        {
            get { return callForwardingEnabled; }
            set { this.callForwardingEnabled = value; }
        }

        public bool CallForwardingAvailable
        {
            get { return this.callForwardingAvailable; }
            set { this.callForwardingAvailable = value; }
        }

        /// <summary>
        /// True while the countdown started by SetCallForward is running.
        /// </summary>
        public bool CallForwardingTimerEnabled
        {
            get { return this.forwardingSuccessTimer.Enabled; }
        }

        /* timer for the command sequence of cancel, set call forwarding to check for success of the command */
        public void CallForwardingStopTimer()
        {

            // The lock makes concurrent callers of this method stop the timer once, so
            // StopCallForwardingWaitTimer(false) is sent only while the timer is running.
            lock (forwardingSuccessTimer)
            {
                if (forwardingSuccessTimer.Enabled)
                {
                    forwardingSuccessTimer.Stop();
                    myPreferredDeviceManager.GetPreferredProvider().StopCallForwardingWaitTimer(false);
                }

            }
        }



        /// <summary>
        /// Returns the provider's status for "rest" or "iporest" when the provider is enabled and
        /// in service. Returns forwardHref unchanged for "cm323" or "cm323sc" after requesting
        /// forwarding to forwardingUri. Returns null otherwise, including the out-of-service rest
        /// case after logging.
        /// </summary>
        public string SetCallForward(string forwardHref, Tel forwardingUri)
        {
            if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("rest")) || myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("iporest")))
            {
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    String status = myPreferredDeviceManager.GetPreferredProvider().SetCallForwarding(forwardHref, forwardingUri);
                    return status;
                }
                else
                {
                    Logger.UpdateLogFile("CallForwardingManager: Error: SetCallForward attempted while Provider not in service");
                }
            }
            else if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323")) ||
                     myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323sc")))
            {
                myPreferredDeviceManager.GetPreferredProvider().SetSparkCallForwarding(forwardingUri);
                // Starts the 20-second countdown; if CallForwardingStopTimer does not stop it
                // first, OnTimedEvent looks for a delayed session to end.
                forwardingSuccessTimer.Start();

                return forwardHref;
            }
            return null;
        }

        /// <summary>
        /// Cancels only when the provider is enabled and in service; otherwise it just logs. For
        /// "cm323" types it re-queries the status and discards the reply, then blocks the calling
        /// thread for 500 ms.
        /// </summary>
        public void CancelCallForward(String forwardsHref)
        {
            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().CancelCallForwarding(forwardsHref);

                if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323")) ||
                     myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323sc")))
                {
                    myPreferredDeviceManager.GetPreferredProvider().GetSparkCallForwardingStatus();
                }

                Thread.Sleep(500);

            }
            else
            {
                Logger.UpdateLogFile("CallForwardingManager: Error: CancelCallForward attempted while Provider not in service");
            }
        }

        /// <summary>
        /// "on" gives enabled and available, "off" gives disabled but available, and any other
        /// reply gives neither. The raw reply is returned as received.
        /// </summary>
        public string GetSparkCallForwarding()
        {
            string result = myPreferredDeviceManager.GetPreferredProvider().GetSparkCallForwardingStatus();
            if (result.Equals("on"))
            {
                CallForwardingEnabled = true;
                CallForwardingAvailable = true;
            }
            else if (result.Equals("off"))
            {
                CallForwardingEnabled = false;
                CallForwardingAvailable = true;
            }
            else
            {
                this.CallForwardingAvailable = false;
                this.CallForwardingEnabled = false;
            }
            return result;
        }

        /// <summary>
        /// Looks up the forwarding href for the user's own number; an empty or null href marks
        /// forwarding unavailable. The href is returned as received, and CallForwardingEnabled is
        /// left untouched.
        /// </summary>
        public string GetRESTCallForwarding()
        {
            string status = myPreferredDeviceManager.GetPreferredProvider().GetForwardsHref(Tel.MyNumber.Uri);

            if (string.IsNullOrEmpty(status))
            {
                this.CallForwardingAvailable = false;
                return status;
            }
            else
            {
                this.CallForwardingAvailable = true;
                return status;
            }
        }

        /// <summary>
        /// A null or empty dictionary means disabled, and any entry at all means enabled. The
        /// dictionary is returned as received, possibly null, and availability is not changed.
        /// </summary>
        public StringStringDictionary GetCallForwarding(String forwardsHref)
        {
            StringStringDictionary result = myPreferredDeviceManager.GetPreferredProvider().GetCallForwardingStatus(forwardsHref);

            if (result == null || result.Count == 0)
            {
                CallForwardingEnabled = false;
            }
            else
            {
                CallForwardingEnabled = true;
            }

            return result;
        }


        /// <summary>
        /// Runs on a timer thread when the countdown expires. If a delayed session exists and the
        /// provider is enabled and in service, it ends that session, stops the timer and passes
        /// true to StopCallForwardingWaitTimer, where CallForwardingStopTimer passes false.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // First, check the current message and call state
            if (this.myBootstrapper.ConversationManager.DelayedSessionId != null && myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                Logger.Debug(LOGTAG + "Timer popped for call forwarding session provision, ending session " + myBootstrapper.ConversationManager.DelayedSessionId);

                myPreferredDeviceManager.GetPreferredProvider().EndCall(myBootstrapper.ConversationManager.DelayedSessionId);
                forwardingSuccessTimer.Stop();
                myPreferredDeviceManager.GetPreferredProvider().StopCallForwardingWaitTimer(true);
            }
            else
            {
                Logger.Debug(LOGTAG + "Timer popped for call forwarding session, no delayed session events found");
            }
        }



    }

}
