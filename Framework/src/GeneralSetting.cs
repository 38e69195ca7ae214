/*
 * Backs a settings page and routes telephony call events to conversations. GeneralSetting loads
 * debug mode, a voicemail number and a two-way theme choice from the configuration data manager,
 * exposes them and localized labels to data binding, validates the number through IDataErrorInfo
 * and ValidateChanges, and writes changes back in SaveChanges. Its theme setters keep a warning
 * text, its visibility and its font size in step, raising PropertyChanged as they go.
 * CallEventHandler must have Initialize called before any event arrives, because that is where it
 * takes its managers from the bootstrapper. HandleCallEvent then posts each event to the WPF
 * dispatcher, where CallEvtHandler hands it to the active conference, an existing conversation, or
 * a newly created conversation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace Framework
{
    public class GeneralSetting : IDataErrorInfo, ISetting, System.ComponentModel.INotifyPropertyChanged
    {

        /* Member variables */
        private IConfigurationDataManager myConfigurationDataManager;
        private ILanguageManager myLanguageManager;
        private IImageStore myImageStore;
        private IPopupManager myPopupManager;

        private string settingName;
        private bool debugMode;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private string voiceMailDN;
        /// <summary>
        /// Accepts an optional leading plus followed by one or more digits, star or hash
        /// characters: "+4412*#" matches, "12-34" and "" do not. Callers treat an empty number as
        /// valid before reaching this pattern.
        /// </summary>
        private System.Text.RegularExpressions.Regex voiceMailDNFormat = new System.Text.RegularExpressions.Regex(@"^(\+)?[\d*#]+$");
        //Added for theme features
        private bool galdeviaLiteTheme = false;
        private bool galdeviaDefaultTheme = false;
        /// <summary>
        /// Set by SaveChanges when the stored theme no longer matches the theme currently in
        /// effect, and read by both theme setters to choose their warning logic.
        /// </summary>
        private bool providerRestartRequired = false;
        /// <summary>
        /// Hidden at start, so no warning shows until a theme setter, SaveChanges or
        /// SetInitialTheme decides otherwise.
        /// </summary>
        private System.Windows.Visibility themeWarningVisibility = System.Windows.Visibility.Hidden;
        private string themeWarningText = null;


        /// <summary>
        /// 11 is the same size CalculateFontSizeForLocalization picks for text shorter than 100
        /// characters.
        /// </summary>
        private double themeWarningFontSize = 11;
        

        /* Member Methods */
        public GeneralSetting(ILanguageManager langMgr, IConfigurationDataManager configDataMgr, IImageStore imgStore, IPopupManager popupManager)
        {
            // The four managers are stored first because the lines after this one read from the
            // language and configuration managers.
            myConfigurationDataManager = configDataMgr;
            myLanguageManager = langMgr;
            myImageStore = imgStore;
            myPopupManager = popupManager;
            // The setting name is looked up once here, so SettingName keeps this text for the
            // object's lifetime.
            settingName = myLanguageManager.GetDisplayText("String_GeneralSetting");
            debugMode = myConfigurationDataManager.isInDebugMode();
            // Only the dialable number of the stored voicemail number is kept for editing;
            // SaveChanges turns it back into a Tel before comparing.
            voiceMailDN = myConfigurationDataManager.GetVoiceMailDN().DiallableNumber;
            
            // Theme state is loaded only under this one project name; under any other name both
            // flags stay false and the warning stays hidden.
            if (myConfigurationDataManager.ProjectName.Equals("LyncAddin"))
            {
                SetInitialTheme();
            }                           
        }

        public bool DebugMode
        {
            get { return debugMode; }
            // Stores the value in the field only; no PropertyChanged is raised for it.
            set { debugMode = value; }
        }
        public string VoiceMailDN
        {
            get
            {
                return voiceMailDN;
            }
            set
            {
                // Any string is accepted here; format checks happen later in the IDataErrorInfo
                // indexer and in ValidateChanges.
                voiceMailDN = value;
            }
        }
        private bool ValidVoiceMailDN(string value)
        {
            // Regex.Match throws on a null input, which is why both callers test IsNullOrEmpty
            // before calling this.
            System.Text.RegularExpressions.Match match = voiceMailDNFormat.Match(value);
            return match.Success;
        }

        public string ProductName
        {
            get { return myConfigurationDataManager.ProductName; }
        }
        public string EnableDebugModeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_EnableDebugModeLabel"); }
        }
        public string VoiceMailNumberLabel
        {
            get { return myLanguageManager.GetDisplayText("String_VoiceMailNumberLabel"); }
        }
        public string VoiceMailLabel
        {
            get { return myLanguageManager.GetDisplayText("String_VoiceMailLabel"); }
        }

        public string SettingName
        {
            get
            { return settingName; }
        }

        public string DisclaimerLabel
        {
            get
            { return myLanguageManager.GetDisplayText("String_Disclaimer"); }
        }

        public string DisclaimerText
        {
            get
            { return myLanguageManager.GetDisplayText("String_NoE911Support"); }
        }

        public string DisclaimerImage
        {
            get
            { return myImageStore.DisclaimerImage.ToString(); }

        }

        public bool IsNOTIPOEnvironment
        {
            // True whenever the active provider type is anything other than the type registered
            // under the "iporest" key.
            get { return (!myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("iporest"))); }
        }

        /// <summary>
        /// Rereads the same stored values as the constructor, discarding edits. Debug mode and the
        /// voicemail number change without notification; the theme state is reloaded through
        /// SetInitialTheme, which does notify.
        /// </summary>
        public void UndoChanges()
        {
            debugMode = myConfigurationDataManager.isInDebugMode();
            voiceMailDN = myConfigurationDataManager.GetVoiceMailDN().DiallableNumber;
            
            if (myConfigurationDataManager.ProjectName.Equals("LyncAddin"))
            {
                SetInitialTheme();
            }                           
        }

        public bool ValidateChanges(SettingsWindow window)
        {
            // Null or empty counts as valid, so a cleared number passes; "12a" fails the pattern,
            // shows the localized error dialog and makes this return false.
            bool voiceMailDNValid = String.IsNullOrEmpty(VoiceMailDN) || ValidVoiceMailDN(VoiceMailDN);
            if (voiceMailDNValid == false)
            {
                window.ShowErrorMsgDialog("String_SettingsInvalid");
                return false;
            }
            return true;
        }


        public bool SaveChanges()
        {
            // The edited text is wrapped in a Tel so the comparison below can use
            // IntelligentEquals instead of plain string equality.
            Tel vmdn = new TelString(voiceMailDN);
            // The number is written back only when it differs from the stored one under
            // IntelligentEquals, so an unchanged number is not rewritten.
            if (vmdn.IntelligentEquals(myConfigurationDataManager.GetVoiceMailDN()) == false)
            {
                myConfigurationDataManager.SetVoiceMailDN(vmdn);
            }
            
            //Validate theme selection
            if (galdeviaDefaultTheme.Equals(myConfigurationDataManager.ThemeInRegistry) == false)
            {
                myConfigurationDataManager.ThemeInRegistry = galdeviaDefaultTheme;
                // The text is set before the visibility because the visibility setter sizes the
                // font from the current text.
                ThemeWarningText = myLanguageManager.GetDisplayText("String_SignOutRequiredForThemeChange");
                
                // If the saved choice equals the theme already in effect, nothing needs a restart,
                // so the warning is hidden and the restart flag cleared.
                if (galdeviaDefaultTheme.Equals(myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled))
                {
                    ThemeWarningVisibility = System.Windows.Visibility.Hidden;
                    providerRestartRequired = false;
                }
                else
                {
                    ThemeWarningVisibility = System.Windows.Visibility.Visible;
                    providerRestartRequired = true;
                }
            }

            // Always reports success; theme and number writes above are not checked for failure
            // here.
            return true;
        }

        public bool ProviderRestartRequired
        {
            get { return this.providerRestartRequired; }
            set { providerRestartRequired = value; }
        }

        protected void OnPropertyChanged(string name)
        {
            // Raises nothing when no handler is attached, so calls made before binding are
            // harmless.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public void PerformPostDisplayOperations()
        {
        }

        string IDataErrorInfo.Error
        {
            // Returning null reports no object-level error; only the per-property indexer below
            // produces messages.
            get { return null; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Only the VoiceMailDN column is checked, and only a non-empty value that fails
                // the pattern yields the localized message; every other case returns null, which
                // binding reads as no error.
                if (columnName == "VoiceMailDN" && !String.IsNullOrEmpty(VoiceMailDN) && !ValidVoiceMailDN(VoiceMailDN))
                {
                    return myLanguageManager.GetDisplayText("String_VoiceMailDNDigtsOnly");
                }
                else
                {
                    return null;
                }
            }
        }

        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {
        }

        //properties and labels for theme functionaliy
        public string ThemesHeader
        {
            // Localized header for the theme section.
            get { return myLanguageManager.GetDisplayText("String_Themes"); }
        }

        private void SetInitialTheme()
        {

            // Both flags are set through their property setters, so each setter's warning logic
            // runs with whatever ProviderRestartRequired holds at this moment; after a save that
            // set it, they take the restart branch.
            GaldeviaDefaultTheme = myConfigurationDataManager.ThemeInRegistry;
            GaldeviaLiteTheme = !myConfigurationDataManager.ThemeInRegistry;
            // The sign-out text is restored here, replacing any reverted-theme text left by an
            // earlier setter call.
            ThemeWarningText = myLanguageManager.GetDisplayText("String_SignOutRequiredForThemeChange");

            //Added requirements to enable theme changes at sign in 
            if ((GaldeviaDefaultTheme.Equals(myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)) || (GaldeviaLiteTheme.Equals(!myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)))
            {
                ProviderRestartRequired = false;
                ThemeWarningVisibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                ThemeWarningVisibility = System.Windows.Visibility.Visible;
            }

            // The setters do not raise their own property names, so the default-theme flag is
            // announced here to refresh bound controls.
            OnPropertyChanged("GaldeviaDefaultTheme");
            OnPropertyChanged("ThemeImage");
        }

        public bool GaldeviaLiteTheme
        {
            get
            {
                return galdeviaLiteTheme;
            }
            set
            {
                galdeviaLiteTheme = value;
                // ThemeImage depends on the theme choice, so bindings are told to re-read it.
                OnPropertyChanged("ThemeImage");

                //Update warning based on current theme and selected option
                if(ProviderRestartRequired)
                {
                    if(galdeviaLiteTheme.Equals(!myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled))
                    {
                        ThemeWarningText = myLanguageManager.GetDisplayText("String_ThemeWarningReverted");
                    }
                    else
                    {
                        ThemeWarningText = myLanguageManager.GetDisplayText("String_SignOutRequiredForThemeChange");
                    }
                    ThemeWarningVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    //Added requirements to enable theme changes at sign in 
                    if ((myConfigurationDataManager.ThemeInRegistry) == true)
                    {
                        if (galdeviaLiteTheme == true)
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Hidden;
                        }
                    }
                    else
                    {
                        if (galdeviaLiteTheme == true)
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Visible;
                        }
                    }
                }   
            }
        }

        /// <summary>
        /// Mirrors GaldeviaLiteTheme with the comparisons inverted.
        /// </summary>
        public bool GaldeviaDefaultTheme
        {
            get
            {
                return galdeviaDefaultTheme;
            }
            set
            {
                // Example with no restart pending and registry true: setting this to false shows
                // the warning and setting it to true hides it; with registry false the results
                // swap.
                galdeviaDefaultTheme = value;
                // ThemeImage is derived from this flag, so its binding must be refreshed on every
                // change.
                OnPropertyChanged("ThemeImage");

                if (ProviderRestartRequired)
                {
                    if (galdeviaDefaultTheme.Equals(myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled))
                    {
                        ThemeWarningText = myLanguageManager.GetDisplayText("String_ThemeWarningReverted");
                    }
                    else
                    {
                        ThemeWarningText = myLanguageManager.GetDisplayText("String_SignOutRequiredForThemeChange");
                    }
                    ThemeWarningVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    //Added requirements to enable theme changes at sign in 
                    if ((myConfigurationDataManager.ThemeInRegistry) == true)
                    {
                        if (galdeviaDefaultTheme == true)
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (galdeviaDefaultTheme == true)
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ThemeWarningVisibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }
            }
        }

        public string ThemeImage
        {
            get
            {
                // Only the default-theme flag decides the image; the lite flag is never read here.
                if (GaldeviaDefaultTheme)
                {
                    return myImageStore.GaldeviaDefaultThemeImage.ToString();
                }
                else
                {
                    return myImageStore.GaldeviaLiteThemeImage.ToString();
                }
            }
        }

        public string EnableGaldeviaDefaultThemeLabel
        {
            get{ return myLanguageManager.GetDisplayText("String_GaldeviaDefaultThemeLabel");}
        }

        public string ThemeWarningText
        {
            get { return this.themeWarningText;  }
            // Changing the text does not recompute the font size; that happens only when
            // ThemeWarningVisibility is set, so text must be set first.
            set { themeWarningText = value; OnPropertyChanged("ThemeWarningText");}
        }

        public double ThemeWarningFontSize
        {
            get { return themeWarningFontSize; }
            // Raises notification so the warning's bound font size updates after
            // CalculateFontSizeForLocalization changes it.
            set { themeWarningFontSize = value; OnPropertyChanged("ThemeWarningFontSize"); }
        }

        public string EnableGaldeviaLiteThemeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_GaldeviaLiteThemeLabel"); }
        }

        public System.Windows.Visibility ThemeWarningVisibility
        {
            get { return this.themeWarningVisibility; }
            set 
            { 
                // Every assignment, even of an unchanged value, resizes the font for the current
                // text and raises notification.
                this.themeWarningVisibility = value;

                //Localize font size
                CalculateFontSizeForLocalization(ThemeWarningText);

                OnPropertyChanged("ThemeWarningVisibility"); 
            }
        }

        public System.Windows.Visibility EnableThemeVisability
        {
            get
            {
                // Collapsed, unlike Hidden, removes the theme section from layout entirely when
                // the project name does not match.
                if (myConfigurationDataManager.ProjectName.Equals("LyncAddin"))
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Picks a font size from text length: under 100 characters gives 11, 100 to 150 gives 10,
        /// over 150 gives 9; a 120-character warning gets 10. Null text leaves the current size
        /// unchanged.
        /// </summary>
        private void CalculateFontSizeForLocalization(string displayText)
        {
            if (displayText != null)
            {
                if (displayText.Length < 100)
                {
                    ThemeWarningFontSize = 11;
                }
                else if (displayText.Length >= 100 && displayText.Length <= 150)
                {
                    ThemeWarningFontSize = 10;
                }
                else if (displayText.Length > 150)
                {
                    ThemeWarningFontSize = 9;
                }
            }
        }
    }
    /// <summary>
    /// Receives telephony call and conference events and decides which conversation, if any, each
    /// one belongs to, creating conversations for new calls.
    /// </summary>
    public class CallEventHandler : ICallEventHandler, IManageable
    {
        /// <summary>
        /// Prefix added to every log line written by this class.
        /// </summary>
        private const string LOGTAG = "CallEventHandler: ";
        private IConfigurationDataManager myConfigurationDataManager;
        private IConversationManager myConversationManager;
        private IContactManager myContactManager;
        private IClientManager myCommunicator;
        private ICallForwardingManager myCallForwardingManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IBootstrapper myBootstrapper;
        private IEC500Manager myEC500Manager;

        /// <summary>
        /// Counter appended to the unknown-number address to build distinct addresses for held
        /// second calls; Enable and Disable reset it to 2 and each use increments it.
        /// </summary>
        private int unknownCallIdx;

        public CallEventHandler(IBootstrapper myBootstrapper)
        {
            // Only the bootstrapper is kept here; every manager field stays null until Initialize
            // runs.
            this.myBootstrapper = myBootstrapper;
        }

        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            // Managers are fetched from the bootstrapper now rather than in the constructor, so
            // they must exist on the bootstrapper by the time Initialize is called.
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myContactManager = myBootstrapper.ContactManager;
            myCommunicator = myBootstrapper.ClientManager;
            myCallForwardingManager = myBootstrapper.CallForwardingManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myEC500Manager = myBootstrapper.EC500Manager;

        }

        public bool Enable()
        {
            // Resets the unknown-number counter so synthesized addresses start again at suffix 2.
            unknownCallIdx = 2;
            return true;
        }

        public bool Disable()
        {
            unknownCallIdx = 2;
            return true;
        }

        public void HandleCallEvent(AbstractEventArgs e)
        {
            
            //Only Process call events if processing is to continue
            if (myConversationManager.SuppressCallEvents == false)
            {
                // Assumes a WPF Application exists; its dispatcher runs CallEvtHandler on the UI
                // thread.
                System.Windows.Threading.Dispatcher disp = System.Windows.Application.Current.Dispatcher;
                // BeginInvoke queues the handler at Send, the highest dispatcher priority, and
                // returns at once, so the checks below can run before the event is actually
                // handled.
                disp.BeginInvoke(new System.Action(() => { CallEvtHandler(e); }), System.Windows.Threading.DispatcherPriority.Send);

                if (myEC500Manager.EC500Enabled)
                {
                    // For a known conversation that has not finished its EC500 check, an alerting
                    // or connected event asks the preferred provider for the session's call
                    // information, but only while that provider is enabled and in service.
                    IConversation conv = myConversationManager.findAssociatedConversationbySessionID(e.SessionID);
                    if ((conv != null) && !conv.FinishCheckingForEC500)
                    {
                        if ("alerting".Equals(e.State) || "connected".Equals(e.State))
                        {
                            if        (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                            {
                                myPreferredDeviceManager.GetPreferredProvider().GetCallSessionInformationList(e.SessionID);
                            }
                        }
                    }
                }
              
                
                if ("alerting".Equals(e.State))
                {
                    // Every alerting event blocks the calling thread for 25 ms after it is queued,
                    // before this method returns.
                    System.Threading.Thread.Sleep(25);
                }
                
            }
            else
            {
                // While suppressed, events in an in-call state are dropped and all others go to
                // the conversation manager's disabled-mode handler.
                if (AddinConversationState.isInACall(e.State) == false)
                {
                    myConversationManager.HandleCallEventDuringDisable(e);
                }
            }


        }

        private void CallEvtHandler(AbstractEventArgs args)
        {
            // Read once per event; a conference event with no active conference is only logged.
            IConference conference = myConversationManager.ActiveConference;
            bool contactAlreadyAddedForGaldeviaSimulator = false;
            if (args is ConferenceEventArgs)
            {
                ConferenceEventArgs ce = (ConferenceEventArgs)args;
                if (conference != null)
                {
                    conference.HandleConferenceEvent(ce);
                }
                else
                {
                    Logger.Debug(LOGTAG + "Ignoring event " + ce.State + " for unknown conference " + ce.ConferenceID + " session " + ce.SessionID);
                }
            }
            else if (args is CallEventArgs)
            {
                CallEventArgs e = (CallEventArgs)args;
                // Any failure while routing a call event is logged and the event dropped;
                // out-of-memory is the one exception rethrown.
                try
                {
                    Logger.Debug(LOGTAG + "CallEvtHandler " + e.ToString());

                    #region handle Delayed event
                    // A delayed event only records its session as delayed and stops; the next
                    // event for that same session clears the mark and is then routed normally.
                    if (e.State == "delayed")
                    {
                        Logger.Debug("CallEventHandler: Currently Delayed Event is for Session " + e.SessionID);
                        myConversationManager.DelayedSessionId = e.SessionID;
                        return;
                    }
                    else if (e.SessionID == myConversationManager.DelayedSessionId)
                    {
                        myConversationManager.DelayedSessionId = null;
                    }
                    #endregion handle Delayed event

                    // Conference membership is checked before any conversation lookup, so calls
                    // that belong to the active conference never reach the conversation paths.
                    if (conference != null && conference.IsConferenceConversation(e.SessionID))
                    {
                        conference.HandleCallEvent(e);
                    }
                    else
                    {
                        // Look for existing conversation associated with the session.
                        IConversation conversation = myConversationManager.findAssociatedConversationbySessionID(e.SessionID);
                        // A failed event whose session is no longer live is matched against
                        // conversations by their disconnected session id.
                        if((conversation == null)  && ("failed".Equals(e.State))) 
                        {
                           conversation = myConversationManager.FindAssociatedConversationbyDisconnectedSessionID(e.SessionID);
                        }
                        if (conversation != null)
                        {
                            // Found a previously hooked-up conversation for the session.
                            // Handle the event on the associated conversation.
                            conversation.HandleCallEvent(e);

                            //If the device is cs1000 and the preferred provider is rest disable the callforward button based on
                            //the number of active converstions.
                            if (myConfigurationDataManager.SystemType == "CS1000" && myPreferredDeviceManager.GetPreferredProvider().GetProviderType() == ProviderType.GetProviderType("rest"))
                            {
                                IUserOptionsPaneManager userOptions = myBootstrapper.UserOptionsPaneManager;
                                IList<IConversation> converstions = myConversationManager.GetConversationsInAnActiveCallState();
                                IList<IConversation> check = new List<IConversation>();
                                foreach (IConversation c in converstions)
                                {
                                    if (c != null)
                                    {
                                        if (c.State != "held")
                                        {
                                            check.Add(c);
                                        }
                                    }
                                }
                                userOptions.enableCallForwardButton("phone", check.Count == 0);
                            }

                        }
                        else
                        {
                            // Determine the set of contacts associated with the call.
                            ContactDictionary contacts = new ContactDictionary();
                            IContact contact = null;

                            // The event counts as outgoing when the calling party is this user's
                            // own number; otherwise the incoming branch clears this flag.
                            bool outgoingCall = true;
                            if (Tel.MyNumber.Equals(e.Calling))
                            {
                                // An outgoing event with an undefined called party cannot be
                                // matched to any contact, so it is dropped.
                                if (e.Called.IsDefined == false)
                                {
                                    Logger.Debug(LOGTAG + "Ignoring call event received for undefined called party: " + e.Called);
                                    return;
                                }
                                else if (myContactManager.InDuplicatePhoneNumbers(e.Called) && !outgoingCall)
                                {
                                    IConversation conv = myConversationManager.FindConversationByCalled(e.Called);
                                    if (conv != null)
                                    {
                                        conv.HandleCallEvent(e);
                                        return;
                                    }
                                }
                                else if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323")) || myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323sc")) || myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("telecommuter")))
                                {
                                    // For these provider types an event is routed straight to the
                                    // active conversation while it is still making a call. It is
                                    // dropped only when the called party is the unknown number,
                                    // differs from the active called party, and the state is
                                    // in-call or idle.
                                    if ((myConversationManager.ActiveConversation != null) && (myConversationManager.ActiveConversation.State.Equals("makingcall")))
                                    {
                                        Tel activeCalled = myConversationManager.ActiveConversation.Called;
                                        myConversationManager.ActiveConversation.CallDirection = AddinConversation.CallingDirection.OutgoingCall;
                                        Logger.Debug(LOGTAG + "activeCalled is " + activeCalled.Debug + ", e.Called is " + e.Called.Debug);
                                        if (activeCalled.Equals(e.Called) || !Tel.UNKNOWNNUMBERTEL.Equals(e.Called) || (!AddinConversationState.isInACall(e.State) && !"idle".Equals(e.State)))
                                        {
                                            myConversationManager.ActiveConversation.HandleCallEvent(e);
                                            return;
                                        }
                                        else
                                        {
                                            Logger.Debug(LOGTAG + "Handling SessionCreatedEvent with empty remote address for an outgoing call - ignore this event.");
                                            return;
                                        }

                                    }
                                }
                                // Outgoing call event
                                // Get contact associated with e.Called 
                                Logger.Debug(LOGTAG + "CallEventHandler - fetch contact for: " + e.Called);
                                // The device name shown for the call is the called name from the
                                // event when present, otherwise the contact's own name.
                                contact = myContactManager.GetContact(e.Called);
                                

                                if (string.IsNullOrEmpty(e.CalledName))
                                {
                                    contact.DeviceName = contact.Name;
                                }
                                else
                                {
                                    contact.DeviceName = e.CalledName;
                                }
                            }
                            else
                            {
                                // Incoming call event

                                outgoingCall = false;
                                Logger.Debug(LOGTAG + "CallEventHandler - received incoming call, fetch contact for: " + e.Calling);
                                // An empty calling address leaves contact null, so no contact is
                                // added and conversation lookup runs on an empty set.
                                if (AddinURI.IsNullOrEmpty(e.Calling) == false)
                                {
                                    contact = myContactManager.GetContact(e.Calling);
                                    
                                    if (string.IsNullOrEmpty(e.CallingName))
                                    {
                                        contact.DeviceName = contact.Name;
                                    }
                                    else
                                    {
                                        contact.DeviceName = e.CallingName;
                                    }
                                }
                                // Under do not disturb an incoming call is dropped, except a call
                                // whose session was ongoing at the last shutdown, which is still
                                // presented.
                                if (myCommunicator.ObtainMyAvailability() == "do not disturb" && !ThisCallWasInACallAtLastShutdown(e.SessionID))
                                {
                                    IgnoreCallWhenDND(e);
                                    Logger.UpdateLogFile(LOGTAG + "Communicator set to \"Do Not Disturb\" - call will not be presented.");
                                    return;
                                }
                            }

                            // Add contact to list of contacts associated with call
                            if (contact != null)
                            {
                                if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323")) || myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323sc")))
                                {
                                    // Suppress events for unmanaged calls with unknown number.
                                    if (contact.SipUri.Equals(Tel.UNKNOWNNUMBERTEL) && !AddinConversationState.isInACall(e.State) && !"idle".Equals(e.State))
                                    {
                                        Logger.Debug(LOGTAG + "CallEventHandler - received " + e.State + " event for an unmanaged call with unknown number - event suppressed");
                                        return;
                                    }
                                }
                                // Contacts are keyed by their SIP URI.
                                contacts.Add(contact.SipUri, contact);
                            }

                            // Look for previously hooked-up conversation that involves any contact
                            Logger.Debug(LOGTAG + "CallEventHandler - fetch associated conversation for lists of contacts.");
                            conversation = myConversationManager.findAssociatedConversation(contacts);
                            if (conversation != null)
                            {
                                // On rest or iporest, a failed event with no session id on either
                                // side for a conversation still making a call reuses that
                                // conversation only if it keeps its window open; otherwise it
                                // becomes null and, since the state is failed, nothing is created.
                                if ((myPreferredDeviceManager.GetPreferredProvider().GetProviderType() == ProviderType.GetProviderType("rest") || myPreferredDeviceManager.GetPreferredProvider().GetProviderType() == ProviderType.GetProviderType("iporest")) && (String.IsNullOrEmpty(e.SessionID) && String.IsNullOrEmpty(conversation.SessionID) && e.State == "failed" && conversation.State == "makingcall"))
                                {
                                    if (conversation.KeepConversationWindowOpen() == false)
                                    {
                                        conversation = null;
                                    }
                                    else
                                    {
                                        Logger.Debug(LOGTAG + "Failed Rest MakeCall - allow event to be processed");
                                    }
                                }
                                else if ((conversation.SessionID != e.SessionID) && AddinConversationState.isInACall(conversation.State) && myConfigurationDataManager.SystemType != "CS1000")
                                {
                                    if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323")) || myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323sc")))
                                    {
                                        // On these provider types, a held event on a conversation
                                        // with an unknown called number gets a synthesized
                                        // address, the unknown number plus the counter (suffix 2
                                        // first, then 3), so the held call becomes a new
                                        // conversation with its own contact.
                                        if (conversation.Called.Equals(Tel.UNKNOWNNUMBERTEL) && e.State.Equals("held"))
                                        {
                                            e.Called = new TelURI(Tel.UNKNOWNNUMBERTEL + Convert.ToString(unknownCallIdx++));
                                            IContact heldContact = myContactManager.GetContact(e.Called);
                                            heldContact.DeviceName = contact.DeviceName;
                                            contacts.Clear();
                                            contacts.Add(heldContact.SipUri, heldContact);
                                            contactAlreadyAddedForGaldeviaSimulator = true;
                                            conversation = null;
                                        }
                                    }
                                    
                                    if (contactAlreadyAddedForGaldeviaSimulator == false)
                                    {
                                        Logger.UpdateLogFile(LOGTAG + "Received 2nd incoming call from participant " + contact.Name + " with whom we are already involved in a call.  2nd call will not be presented.");
                                        return;
                                    }
                                }
                                else if (conversation.KeepConversationWindowOpen() == false)
                                {
                                    conversation = null;
                                }
                            }

                            if (conversation == null && contactAlreadyAddedForGaldeviaSimulator == false)
                            {
                                if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323")) || myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323sc")) || myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("telecommuter")))
                                {
                                    Logger.Debug(LOGTAG + "CallEventHandler - received incoming call, fetch associated conversation for OneX.");
                                    // The OneX lookup runs only when no conversation was found and
                                    // no held-call contact was synthesized.
                                    conversation = myConversationManager.findConversationForOneX(contacts); // Find conversation involving a OneX contact;
                                }
                            }

                            // With this system type and a non-rest preferred provider, a
                            // conversation already in a call is not reused, so the event starts a
                            // new conversation.
                            if ((conversation != null) && AddinConversationState.isInACall(conversation.State) && myConfigurationDataManager.SystemType == "CS1000" && myPreferredDeviceManager.GetPreferredProvider().GetProviderType() != ProviderType.GetProviderType("rest"))
                            {
                                conversation = null;
                            }

                            if (conversation == null)
                            {
                                // Terminating states never create a conversation; such an event
                                // with no matching conversation is simply dropped.
                                if (e.State != "disconnecting" && e.State != "disconnected" && e.State != "failed")
                                {
                                    if (outgoingCall == true)
                                    {
                                        Logger.Debug(LOGTAG + "CallEventHandler - Outgoing call, create conversation, fetch associated conversation for list of contacts, and create conversation window");
                                        // The conversation is created in the making-call state,
                                        // registered as active with the event, then has its state
                                        // overwritten with the event's state before its window is
                                        // created.
                                        conversation = myConversationManager.createConversation(contacts, "makingcall", contact.GetDeviceTypeByNumber(e.Called));
                                        myConversationManager.UpdateActiveConversations(conversation, e);
                                        conversation.State = e.State;
                                        conversation.SessionID = e.SessionID;
                                        conversation.SpecialReason = e.ReasonText;
                                        conversation.CreateConversationWindow();
                                        conversation.CallDirection = AddinConversation.CallingDirection.OutgoingCall;

                                    }
                                    else
                                    {
                                        // Incoming conversations are created for rest and iporest
                                        // providers always, and for the three other listed
                                        // provider types only while call forwarding is off; in
                                        // every other case the event is only logged.
                                        if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("rest")) || myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("iporest")) || ((myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323")) || myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("cm323sc")) || myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("telecommuter"))) && myCallForwardingManager.CallForwardingEnabled == false))
                                        {
                                            myConversationManager.CreateIncomingConversation(e, contacts);
                                        }
                                        else
                                        {
                                            Logger.Debug(LOGTAG + "Received Call Notification Event while forwarding enabled.  Calling: " + e.Calling.Debug + "; Called: " + e.Called.Debug + "; Event Type: " + e.State);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A matching conversation, whether found or reused, handles the
                                // event itself.
                                conversation.HandleCallEvent(e);
                            }
                        }
                    }
                }
                catch (System.OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Log and do nothing with event.
                    Logger.Debug(LOGTAG + "CallEvtHandler failed. " + e.ToString(), ex);
                    return;
                }
            }
        }


        /// <summary>
        /// Determine whether the session id identifies a call that was in a call at the last shutdown
        /// </summary>
        /// <param name="sessionID">SessionID of offending event</param>
        /// <returns>True if the session ID is in the ongoing list, false otherwise</returns>
        private bool ThisCallWasInACallAtLastShutdown(string sessionID)
        {
            // Compares session ids case-insensitively; an empty list returns false without
            // touching sessionID, while a null sessionID throws once the list has an entry.
            foreach (string ID in myConfigurationDataManager.GetOngoingCallsAtLastShutdown())
            {
                if (string.Equals(sessionID.ToLower(), ID.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        private void IgnoreCallWhenDND(CallEventArgs e)
        {

            // Only alerting events are actively ignored, and only through an enabled, in-service
            // preferred provider; for other states the caller's return alone keeps the call from
            // being presented.
            if (e.State == "alerting" && myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().IngoreCall(e.SessionID, 0);

            }
        }
    }
}
