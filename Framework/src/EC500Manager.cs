/*
 * Tracks the EC500 state of the preferred provider and relays EC500 requests to it. The
 * constructor keeps only the bootstrapper. Initialize must run before any other member, because it
 * fetches the managers and EC500 settings that the rest of the class uses. Provider events arrive
 * through HandleEC500Event and are moved onto the WPF dispatcher, where they update the cached
 * EC500Enabled flag and the EC500 settings. Status queries refresh the same flag.
 */
using System;
using Framework;

namespace Framework
{
    ///<summary>
    /// This class acts as the receiver for EC500 related events 
    ///</summary>
    public class EC500Manager : IEC500Manager, IManageable
    {
        ///<summary>A constant for the class name used in the logs</summary>
        private const string LOGTAG = "EC500Manager";

        private IConfigurationDataManager   myConfigurationDataManager;
        private PreferredDeviceManager      myPreferredDeviceManager;
        private IBootstrapper               myBootstrapper;
        private IConversationManager        myConversationManager;
        /// <summary>
        /// Cached result of the last status check or event; "on" from the provider is the only
        /// state that makes it true.
        /// </summary>
        private bool                        ec500Enabled;
        /// <summary>
        /// May still be null after Initialize; the first EC500 event fetches it again.
        /// </summary>
        private EC500Settings               myEC500Settings;

        ///<summary>Initializes a new instance of the EC500Manager class.</summary>
        ///<param name="myBootstrapper">Bootstrapper</param>
        public EC500Manager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper     =   myBootstrapper;
        }

        public void Initialize()
        {
            Logger.Debug ("EC500ManagerInitializing");
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myEC500Settings = myBootstrapper.SettingsManager.EC500Settings;
        }

        /// <summary>
        /// Enable EC500 feature.
        /// </summary>
        /// <returns>
        /// Return true is successful
        /// Return false otherwise
        /// </returns>
        public bool Enable ()
        {
            return true;
        }

        /// <summary>
        /// Disable the EC500 feature.
        /// </summary>
        /// <returns>
        /// Return true is successful
        /// Return false otherwise
        /// </returns>
        public bool Disable ()
        {
            return true;
        }

        public void HandleEC500Event(EC500EventArgs e)
        {
            // BeginInvoke queues the handler on the UI thread at Send priority and returns without
            // waiting, so the calling thread is not held up by settings updates.
            System.Windows.Application.
                Current.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                    (Action)delegate()
                    {
                        EC500EventHandler(e);
                    });
        }

        /// <summary>
        /// Handles EC500 Event
        /// </summary>
        /// <param name="e"></param>
        public void EC500EventHandler(EC500EventArgs e)
        {
            Logger.Debug("EC500Manager Handling EC500 Event for " + e.Mode + " provider type.");

            // The first event that finds no settings only fills them in and sets their EC500Mode
            // from the provider's state, then returns. EC500Enabled is not touched until a later
            // event.
            if (myEC500Settings == null)
            {
                myEC500Settings = myBootstrapper.SettingsManager.EC500Settings;
                /* Populate the initial EC500 Status*/
                if (myEC500Settings != null)
                {
                    myEC500Settings.EC500Mode = myPreferredDeviceManager.GetPreferredProvider().SparkEC500State().Equals("on");
                }

                Logger.Debug("EC500Manager Populating initial EC500 settings. ");
                return;

            }

            Logger.Debug("EC500Manager Updating EC500 settings. ");
            // The comparison is exact and case-sensitive, so only "on" gives true.
            EC500Enabled = myPreferredDeviceManager.GetPreferredProvider().SparkEC500State().Equals("on");

            // Reads the settings again from the settings manager rather than using the cached
            // field.
            myBootstrapper.SettingsManager.EC500Settings.UpdateEC500State();
        }


        public bool EC500Enabled
        {
            get
            {
                return ec500Enabled;
            }
            set
            {
                ec500Enabled = value;
            }
        }

        public bool EC500FeatureIsEnabled()
        {
            return myPreferredDeviceManager.GetPreferredProvider().IsEC500FeatureEnabled;
        }

        public void ThisIsAnEC500Call(string connectionId)
        {
            // If no conversation matches the session id, no call is marked.
            IConversation myEC500Conversation = myConversationManager.findAssociatedConversationbySessionID(connectionId);
            if (myEC500Conversation != null)
            {
                myEC500Conversation.IsThisCallEC500 = true;
            }
        }

        public string SetEC500(string ec500sHref)
        {
            // Only the provider types "cm323" and "cm323sc" handle this request, and for them the
            // given href is returned unchanged. For any other type nothing is sent and null is
            // returned.
            if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323"))
                || (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323sc"))))
            {
                myPreferredDeviceManager.GetPreferredProvider().SetSparkEC500();
                return ec500sHref;
            }
            return null;
        }

        public void CancelEC500(string ec500sHref)
        {
            // The cancel is sent only when the provider is enabled and in service; otherwise the
            // attempt is only logged.
            if (myPreferredDeviceManager.ProviderEnabled &&
                myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().CancelEC500(ec500sHref);
                string state = string.Empty;

                if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323"))
                 || (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323sc"))))
                {
                    state = myPreferredDeviceManager.GetPreferredProvider().SparkEC500State();
                }

                // Provide some delay for the underlying SPARK to process this EC500 request; SPARK doesn't like quick succession requests.
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                Logger.UpdateLogFile("EC500ManagerError: CancelEC500 attempted while Provider not in service");
            }
        }

        public string SparkEC500Status()
        {
            string status = myPreferredDeviceManager.GetPreferredProvider().SparkEC500State();
            // Any status other than "on" clears the flag.
            if (status.Equals("on"))
            {
                EC500Enabled = true;
            }
            else
            {
                EC500Enabled = false;
            }

            return status;
        }


        public StringStringDictionary GetEC500(string EC500sHref)
        {
            StringStringDictionary sSdictionary = myPreferredDeviceManager.GetPreferredProvider().GetEC500Status(EC500sHref); 
            // A null or empty status dictionary counts as disabled, and any entry counts as
            // enabled; the dictionary is returned either way, null included.
            if (sSdictionary == null || sSdictionary.Count == 0)
            {
                EC500Enabled = false;
            }
            else
            {
                EC500Enabled = true;
            }
            return sSdictionary;
        }
    }
}
