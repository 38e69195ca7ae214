/*
 * Base for managers of the user options window: derived classes supply the pane and the
 * bootstrapper, and these methods forward mode switches, progress text and call-forward button
 * state to that pane. Initialize must run before Enable, which reads the active provider type from
 * the configuration data manager fetched there. Most methods skip quietly when no pane exists,
 * while Enable and GetUserOptionsPane use it directly.
 */
using System;
using System.Windows;

namespace Framework
{
    public abstract class UserOptionsPaneManager : IUserOptionsPaneManager, IManageable
    {
        private const string LOGTAG = "UserOptionsPaneManager: ";

        protected IUserOptionsPane optionSettingPane;

        protected IBootstrapper myBootstrapper;

        private IConfigurationDataManager myConfigurationDataManager;

        public void Initialize()
        {
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
        }

        public virtual bool Enable()
        {
            // The provider type is passed to the pane in lower case as its mode string.
            optionSettingPane.enable(myConfigurationDataManager.ActiveProviderType.ToString().ToLower());
            Logger.UpdateLogFile("UserOptionsPaneManager: optionSettingPane instantiated in mode " + myConfigurationDataManager.ActiveProviderType.ToString());
            return true;
        }

        public bool Disable()
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.disable();
            }
            else
            {
                Logger.UpdateLogFile("UserOptionsPaneManager: optionSettingPane not instantiated");
            }
            return true;
        }

        public Window GetUserOptionsPane()
        {
            // A null pane returns null; a pane that isn't a Window throws InvalidCastException.
            return (Window)optionSettingPane;
        }

        public IntPtr GetUserOptionPaneHandle()
        {
            if (optionSettingPane != null)
            {
                return optionSettingPane.OptionPaneHandle;
            }
            return IntPtr.Zero;
        }

        public bool IsMocOrAddinAtTop()
        {
            return optionSettingPane != null && optionSettingPane.IsMocOrAddinAtTop();
        }

        public void SwitchMode(string mode, bool allowSameProvider = false)
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.SwitchMode(mode, allowSameProvider);
            }
        }

        public void updateOptionPane(string mode)
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.UpdateOptionPane(mode);
            }
        }

        public void updateOptionPaneForSetCallFwd(string mode)
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.UpdateOptionPaneForSetCallFwd(mode);
            }
        }

        public void enableCallForwardButton(string mode, bool enable)
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.EnableCallForwardButton(mode, enable);
            }
        }

        public void UpdateOptionPaneToInProgress(string progressMsg, bool bNeedRebuild)
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.UpdateOptionPaneToInProgress(FormatProgressMessage(progressMsg), bNeedRebuild);
            }
        }

        /// <summary>
        /// Breaks one long line for display: if the text exceeds 42 characters and has no newline
        /// yet, a newline goes after the first space at index 28 or later. Example: a 50-character
        /// message whose first such space is at index 30 gets the newline at index 31. Without such
        /// a space the text is unchanged; null or empty returns an empty string.
        /// </summary>
        private string FormatProgressMessage(string progressMsg)
        {
            if (string.IsNullOrEmpty(progressMsg))
            {
                return string.Empty;
            }
            string text = progressMsg;
            if (progressMsg.Length > 42 && progressMsg.IndexOf('\n') == -1)
            {
                char[] characters = text.ToCharArray();
                for (int i = 28; i < characters.Length; i++)
                {
                    if (' ' == characters[i])
                    {
                        // Stops after the first insert, so the scan over the original characters
                        // never runs against the shifted text.
                        text = text.Insert(i + 1, "\n");
                        break;
                    }
                }
            }
            Logger.Debug("FormatProgressMessage: orig='" + progressMsg + "' mod='" + text + "'");
            return text;
        }

        public void hide()
        {
            if (optionSettingPane != null)
            {
                optionSettingPane.hide();
            }
            else
            {
                Logger.UpdateLogFile("UserOptionsPaneManager: optionSettingPane not instantiated");
            }
        }
    }
}
