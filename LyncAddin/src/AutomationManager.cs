/*
 * Runs the add-in from text commands for automated runs. Each call passes a string array whose
 * second element names the action. The matching private method then works through services taken
 * from the bootstrapper: the preferred provider for dialing and touch tones, the conversation
 * manager for call control, and the configuration and settings managers for options. Results and
 * query answers go through UpdateLogFile, which mirrors each line to the general logger and
 * appends it to a separate automation log under the per-user application-data folder. The log path
 * is static, so a logfile command redirects output for every instance from then on.
 */
using System;
using System.Collections.Generic;
using Framework;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Threading;
using System.Xml.XPath;
using Microsoft.Lync.Model;
using System.Collections;

namespace LyncAddin
{
    public class AutomationManager
    {
        private const String LOGTAG = "AutomationManager";
        private const string logFileSuffix = ".log";
        /// <summary>
        /// The path ends with a separator, so file names are joined by plain concatenation here and
        /// in SetLogFile, which also uses this folder as the allowed root.
        /// </summary>
        private static string LogDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galdevia"), @"Galdevia Microsoft Lync Integration") + @"\auto\";
        /// <summary>
        /// Static and shared by all instances; starts as automation.log and is replaced only by an
        /// accepted SetLogFile call.
        /// </summary>
        private static string logFile = LogDir + "automation.log";
        private IBootstrapper bootstrapper;
        private PreferredDeviceManager pdm;
        private IConversationManager conversationManager;

        /// <summary>
        /// The preferred device manager and conversation manager are read once here, so the
        /// bootstrapper must already hold them when this is constructed.
        /// </summary>
        public AutomationManager(IBootstrapper bootstrapper)
        {
            this.bootstrapper = bootstrapper;
            pdm = bootstrapper.PreferredDeviceManager;
            conversationManager = bootstrapper.ConversationManager;

            //Make sure the directory is created before any other writes
            Utilities.CreateDirectoryIfNeeded(LogDir);
        }

        /// <summary>
        /// Element 0 is never read; element 1 is the lowercased command name, and some commands
        /// also read elements 2 and 3, so a short array throws IndexOutOfRangeException. The checks
        /// are separate ifs, so an unknown name produces only the log entry below. For example,
        /// {"run","MakeCall","5551234"} becomes command "makecall" with callee "5551234".
        /// </summary>
        public void InvokeCommand(String[] commandParameters)
        {
            String command = commandParameters[1].ToLower();
            Logger.UpdateLogFile("AutomationManager.InvokeCommand." + command);

            // The cast throws InvalidCastException if the bootstrapper does not implement
            // IManageable.
            if ("disable".Equals(command))
            {
                ((IManageable)bootstrapper).Disable();
            }
            if ("makecall".Equals(command))
            {
                Tel callee = new TelString(commandParameters[2].ToLower());
                Logger.UpdateLogFile("AutomationManager.InvokeCommand.makecall.callee " + callee);
                MakeCall(callee);
            }
            if ("makecallcontact".Equals(command))
            {
                // Element 2 is the contact URI and element 3 names the phone number type to dial,
                // both lowercased before use.
                AddinURI uri = AddinURI.Create(commandParameters[2].ToLower());
                String device = commandParameters[3].ToLower();
                Logger.UpdateLogFile("AutomationManager.InvokeCommand.makecallcontact.uri " + uri.Uri + " device " + device);
                MakeCallContact(uri, device);
            }
            if ("redial".Equals(command))
            {
                // Redials whatever MakeCall or MakeCallContact last stored, so it depends on an
                // earlier dial through this class or the configuration's saved value.
                Tel callee = bootstrapper.ConfigurationDataManager.LastNumberDialed;
                Logger.UpdateLogFile("AutomationManager.InvokeCommand.redial.callee " + callee);
                MakeCall(callee);
            }
            if ("endcall".Equals(command))
            {
                // End, hold, retrieve, tone and in-call queries use the manager's single active
                // conversation; answer, ignore and redirect use the first alerting one instead.
                EndActiveCall(ObtainActiveConversation());
            }
            if ("holdcall".Equals(command))
            {
                HoldActiveCall(ObtainActiveConversation());
            }
            if ("activecalls".Equals(command))
            {
                UpdateLogFile("AutomationManager.activecalls " + conversationManager.GetConversationsInAnActiveCallState());
            }
            if ("isinacall".Equals(command))
            {
                IfInACall();
            }
            // IfInACallWith and IfAlertingWith return without action when there is no matching
            // conversation.
            if ("inacallwith".Equals(command))
            {
                IfInACallWith(ObtainActiveConversation());
            }
            if ("isalerting".Equals(command))
            {
                IfAlerting();
            }
            if ("isalertingwith".Equals(command))
            {
                IfAlertingWith(ObtainAlertingConversation());
            }
            if ("answercall".Equals(command))
            {
                AnswerActiveCall(ObtainAlertingConversation());
            }
            if ("ignorecall".Equals(command))
            {
                IgnoreActiveCall(ObtainAlertingConversation());
            }
            if ("redirectcall".Equals(command))
            {
                RedirectActiveCall(ObtainAlertingConversation(), new TelString(commandParameters[2].ToLower()));
            }
            if ("retrievecall".Equals(command))
            {
                RetrieveActiveCall(ObtainActiveConversation());
            }
            if ("dtmfactivecall".Equals(command))
            {
                DTMFActiveCall(ObtainActiveConversation(), commandParameters[2].ToLower());
            }
            if ("switchmode".Equals(command))
            {
                // The provider name is uppercased here, while the activeprovider setting
                // lowercases its argument before the same GetProviderType lookup.
                String provider = commandParameters[2].ToUpper();
                ProviderType providerType = ProviderType.GetProviderType(provider);
                UpdateLogFile("AutomationManager.InvokeCommand.switchmode.provider " + provider + " providerType " + providerType);
                SwitchMode(ProviderType.GetProviderType(provider));
            }
            if ("signout".Equals(command))
            {
                UpdateLogFile("AutomationManager.InvokeCommand.signout");
                Signout();
            }
        }

        /// <summary>
        /// Same layout as InvokeCommand: element 1 picks the setting, and element 2 holds the value
        /// for commands that set something.
        /// </summary>
        public void InvokeSettingCommand(String[] commandParameters)
        {
            String command = commandParameters[1].ToLower();
            Logger.UpdateLogFile("AutomationManager.InvokeSettingCommand." + command);
            if ("presence".Equals(command))
            {
                GetPresence();
            }
            if ("setpresence".Equals(command))
            {
                UpdatePresence(commandParameters[2].ToLower());
            }
            if ("echo".Equals(command))
            {
                UpdateLogFile(commandParameters[2].ToLower());
            }
            if ("logfile".Equals(command))
            {
                SetLogFile(commandParameters[2].ToLower());
            }
            if ("activeprovider".Equals(command))
            {
                SetActiveProvider(commandParameters[2].ToLower());
            }
            if ("isindebugmode".Equals(command))
            {
                IsInDebugMode();
            }
            if ("setdebugmode".Equals(command))
            {
                SetDebugMode(commandParameters[2].ToLower());
            }
            if ("getvoicemaildn".Equals(command))
            {
                GetVoiceMailNumber();
            }
            if ("setvoicemaildn".Equals(command))
            {
                SetVoiceMailNumber(new TelString(commandParameters[2].ToLower()));
            }
            if ("isec500".Equals(command))
            {
                IsEC500();
            }
            if ("iscallforward".Equals(command))
            {
                IsCallForward();
            }
            if ("setcallforward".Equals(command))
            {
                SetCallForward(commandParameters[2].ToLower());
            }
            if ("cancelcallforward".Equals(command))
            {
                CancelCallForward();
            }
        }

        /// <summary>
        /// Dials from Tel.MyNumber through whichever provider is preferred at call time. The callee
        /// is recorded as the last number dialed only after MakeCall returns, so a throwing
        /// provider leaves the redial target unchanged.
        /// </summary>
        private void MakeCall(Tel callee)
        {
            pdm.GetPreferredProvider().MakeCall(Tel.MyNumber, callee);
            UpdateLogFile("AutomationManager.MakeCall.callee " + callee);
            // Since all calls are placed in this addin currently go ahead and update the number dialed and keep it in sync
            bootstrapper.ConfigurationDataManager.LastNumberDialed = callee;
        }

        /// <summary>
        /// Looks the contact up by URI and picks the number stored for the named type. For example,
        /// device "mobile" dials that contact's mobile number if PhoneNumberType recognises the
        /// name.
        /// </summary>
        private void MakeCallContact(AddinURI uri, String device)
        {
            LyncAddinContactManager LCM = (LyncAddinContactManager)bootstrapper.ContactManager;
            IContact contact = LCM.GetContact(uri);
            Tel selectedNumber = contact.GetPhoneNumberByType(PhoneNumberType.GetType(device));
            // When the contact has no number of that type, nothing is dialed and the redial target
            // is kept.
            if (AddinURI.IsNullOrEmpty(selectedNumber))
            {
                UpdateLogFile("AutomationManager.MakeCallContact.uri " + uri.Uri + " device " + device + " undefined");
                return;
            }
            pdm.GetPreferredProvider().MakeCall(Tel.MyNumber, selectedNumber);
            bootstrapper.ConfigurationDataManager.LastNumberDialed = selectedNumber;
        }

        private IConversation ObtainActiveConversation()
        {
            return conversationManager.ActiveConversation;
        }

        /// <summary>
        /// Returns the first conversation in the alerting list, or null when the list is empty,
        /// which every caller treats as "do nothing".
        /// </summary>
        private IConversation ObtainAlertingConversation()
        {
            IList<IConversation> convs = conversationManager.GetConversationsInAlertingState();
            return (convs.Count > 0) ? convs[0] : null;
        }

        private void IfInACall()
        {
            UpdateLogFile("AutomationManager.InACall " + conversationManager.IsAnyConversationInaCall());
        }

        private void IfInACallWith(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.InACallWith.participants " + icon.Participants);
        }

        private void IfAlerting()
        {
            IList<IConversation> convs = conversationManager.GetConversationsInAlertingState();
            Logger.Debug("AutomationManager.IsAlerting.conversationList " + convs);
            // Reports only whether the alerting list is non-empty; the list itself goes to the
            // debug log.
            UpdateLogFile("AutomationManager.IsAlerting " + (convs.Count > 0));
        }

        private void IfAlertingWith(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.IsAlertingWith.participants " + icon.Participants);
        }

        /// <summary>
        /// Delegates to the options pane so that a scripted switch goes through the same code path
        /// as a user's choice; the cast requires the pane to be a LyncUserOptionsPane.
        /// </summary>
        private void SwitchMode(ProviderType provider)
        {
            LyncUserOptionsPane luop = (LyncUserOptionsPane)bootstrapper.UserOptionsPaneManager.GetUserOptionsPane();
            luop.SwitchMode(provider.ToString(), false);
        }

        private void EndActiveCall(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.EndActiveCall.icon " + icon);
            conversationManager.EndCall(icon);
        }

        private void HoldActiveCall(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.HoldActiveCall.icon " + icon);
            conversationManager.HoldCall(icon);
        }

        private void RetrieveActiveCall(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.RetrieveActiveCall.icon " + icon);
            conversationManager.RetrieveCall(icon);
        }

        /// <summary>
        /// Sends one dialpad request per character, in order, on the conversation's session. For
        /// example, "12#" sends "1", "2", then "#", and an empty string sends nothing.
        /// </summary>
        private void DTMFActiveCall(IConversation icon, String digits)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.DTMFActiveCall.icon " + icon);
            for (int i = 0; i < digits.Length; i++)
            {
                String digit = digits.Substring(i, 1);
                UpdateLogFile("AutomationManager.DTMFActiveCall.digit " + digit);
                pdm.GetPreferredProvider().SendDialpadRequest(icon.SessionID, digit);
            }
            return;
        }

        private void AnswerActiveCall(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.AnswerActiveCall.icon " + icon);
            conversationManager.AnswerCall(icon);
        }

        private void IgnoreActiveCall(IConversation icon)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.IgnoreActiveCall.icon " + icon);
            // The second argument is passed through unchanged as 0.
            conversationManager.IngoreCall(icon, 0);
        }

        private void RedirectActiveCall(IConversation icon, Tel callee)
        {
            if (icon == null)
                return;
            UpdateLogFile("AutomationManager.RedirectActiveCall.icon " + icon);
            conversationManager.RedirectCall(icon, callee);
        }

        /// <summary>
        /// Signs out through the client manager's own signed-out handler rather than a separate
        /// path.
        /// </summary>
        private void Signout()
        {
            UpdateLogFile("AutomationManager.Signout");
            bootstrapper.ClientManager.HandleClientSignedOut();
        }

        private void GetPresence()
        {
            // Reads the current state from the Lync presence manager and logs its availability
            // text; the cast requires the client manager to be a LyncClientManager.
            LyncClientManager LCM = (LyncClientManager)bootstrapper.ClientManager;
            LyncPresenceManager lpm = LCM.LyncPresenceManager;
            LyncPresenceState psTemp = lpm.GetCurrentPresenceState();
            UpdateLogFile("AutomationManager.GetPresence " + psTemp.AvailabilityString());
        }

        private void UpdatePresence(String parm)
        {
            Self self = ((LyncAddinContactManager)bootstrapper.ContactManager).Myself;
            Contact contact = self.Contact;
            // The publish request carries a single entry, availability, mapped from the text by
            // ContactAvailabilityHelper.
            Dictionary<PublishableContactInformationType, object> stateInformation = new Dictionary<PublishableContactInformationType, object>();
            ContactAvailability state = ContactAvailabilityHelper.GetContactAvailabity(parm);
            stateInformation.Add(PublishableContactInformationType.Availability, state);

            try
            {
                // start an asynchronous publish contact information call
                self.BeginPublishContactInformation(stateInformation, delegate(IAsyncResult result)
                {
                    // Polls up to three times at 100 ms intervals. Counts 0, 1 and 2 each sleep,
                    // and at count 3 it logs the failure and stops waiting, about 300 ms in all.
                    int count = 0;
                    while (!result.IsCompleted)
                    {

                        if (count > 2)
                        {
                            Logger.UpdateLogFile("AutomationManagerFail to set user presence. Current user presence Availability " + parm);
                            break;
                        }
                        Thread.Sleep(100);
                        count++;
                    }
                    // call EndPublishContactInformation() to complete the request
                    self.EndPublishContactInformation(result);
                    if (result.IsCompleted)
                    {
                        UpdateLogFile("AutomationManager.UpdatePresence " + parm);
                    }
                }, null);
            }
            catch (LyncClientException lce)
            {
                Logger.UpdateLogFile("AutomationManager.PublishContactInformation failed: Availability " + parm + "  " + lce);
            }
        }

        /// <summary>
        /// Each entry is written to the general logger and also appended to the current automation
        /// log, prefixed by a newline. AppendAllText creates the file when it is missing but needs
        /// the folder, which the constructor creates.
        /// </summary>
        private static void UpdateLogFile(String s)
        {
            Logger.UpdateLogFile(s);
            File.AppendAllText(logFile, Environment.NewLine + s);
        }

        /// <summary>
        /// Resolves LogDir + name + ".log" and accepts it only if it still lies under the
        /// automation folder. For example, "run1" becomes ...\auto\run1.log and is accepted, while
        /// "..\run1" resolves to the parent folder and is rejected, leaving the old log file in
        /// place.
        /// </summary>
        private static void SetLogFile(String log)
        {
            String baseDir = Path.GetFullPath(LogDir);
            String candidate = Path.GetFullPath(LogDir + log + logFileSuffix);
            if (!candidate.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                Logger.UpdateLogFile("AutomationManager.SetLogFile " + log + " rejected, outside " + baseDir);
                return;
            }
            logFile = candidate;
            Logger.UpdateLogFile("AutomationManager.SetLogFile " + log + " " + logFile);
        }

        private void SetActiveProvider(String activeProvider)
        {
            ProviderType providerType = ProviderType.GetProviderType(activeProvider);
            bootstrapper.ConfigurationDataManager.ActiveProviderType = providerType;
            UpdateLogFile("AutomationManager.SetActiveProvider " + activeProvider);
        }

        private void IsInDebugMode()
        {
            UpdateLogFile("AutomationManager.IsInDebugMode " + bootstrapper.ConfigurationDataManager.isInDebugMode());
        }

        private void SetDebugMode(String debugMode)
        {
            // Only "true", in any letter case, enables debug mode; any other text disables it.
            bool d = "true".Equals(debugMode.ToLower());
            bootstrapper.ConfigurationDataManager.ChangeDebugMode(d);
            // The available setting options are reloaded after the change, so they match the new
            // debug mode.
            bootstrapper.SettingsManager.LoadAvailableSettingOptions(false);
            UpdateLogFile("AutomationManager.SetDebugMode " + d);
        }

        private void GetVoiceMailNumber()
        {
            UpdateLogFile("AutomationManager.GetVoiceMailNumber " + bootstrapper.ConfigurationDataManager.GetVoiceMailDN());
        }

        private void SetVoiceMailNumber(Tel voiceMailDN)
        {
            bootstrapper.ConfigurationDataManager.SetVoiceMailDN(voiceMailDN);
            // Setting options are reloaded after the voicemail number is stored, as in
            // SetDebugMode.
            bootstrapper.SettingsManager.LoadAvailableSettingOptions(false);
            UpdateLogFile("AutomationManager.SetVoiceMailNumber " + voiceMailDN);
        }

        private void IsEC500()
        {
            UpdateLogFile("AutomationManager.IsEC500 " + bootstrapper.EC500Manager.SparkEC500Status());
        }

        private void IsCallForward()
        {
            UpdateLogFile("AutomationManager.IsCallForward " + bootstrapper.CallForwardingManager.GetSparkCallForwarding());
            bootstrapper.CallForwardingManager.GetSparkCallForwarding();
        }

        private void SetCallForward(String device)
        {
            LyncAddinContactManager LCM = (LyncAddinContactManager)bootstrapper.ContactManager;
            // Finds the signed-in user's own contact through its URI and forwards to that user's
            // number of the named type; the number is passed on as found.
            IContact contact = LCM.GetContact(AddinURI.Create(LCM.Myself.Contact.Uri));
            Tel selectedNumber = contact.GetPhoneNumberByType(PhoneNumberType.GetType(device));
            bootstrapper.CallForwardingManager.SetCallForward(null, selectedNumber);
            UpdateLogFile("AutomationManager.SetCallForward.device " + device + " forwardTo " + selectedNumber);
        }

        /// <summary>
        /// Logs success once CancelCallForward returns without throwing.
        /// </summary>
        private void CancelCallForward()
        {
            bootstrapper.CallForwardingManager.CancelCallForward(null);
            UpdateLogFile("AutomationManager.CancelCallForward success");
        }
    }
}
