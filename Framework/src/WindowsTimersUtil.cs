/*
 * Keeps Windows from idling during calls and video through SetThreadExecutionState, and switches
 * the screen saver off and back on. getInstance creates one shared instance lazily, and
 * ClearInstance drops it. ClearWindowIdleTime and RestoreWindowIdleTime take and release the
 * system-required state around calls. ClearDisplayIdleTimer and RestoreDisplayIdle, also reachable
 * through DisplayIdleTimer, add and remove the display requirement and the screen saver change.
 * Boolean fields record what was changed so each restore undoes its clear, and one lock serialises
 * all of it.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Framework
{
    public class WindowsTimersUtil
    {
        #region Private Fields 
        private const string LOGTAG = "WindowsTimersUtil: ";

        // Application should use the ES_DISPLAY_REQUIRED flag whenever it detects user input, either directly or indirectly. Direct user input includes 
        // mouse or keyboard input. Indirect examples include very good confirmation that files are being displayed, or an embedded web browser 
        // is redrawing a page or otherwise notifying that the user may be watching the display. 
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const int SPI_SETSCREENSAVEACTIVE = 0x0011;

        /// <summary>
        /// screenSaverActive saves the screen saver state read before disabling;
        /// screenSaverGPOEnabled records that the config manager's GPO flag was switched off
        /// instead.
        /// </summary>
        private bool screenSaverActive;
        private bool screenSaverGPOEnabled;
        /// <summary>
        /// True while the system-required state from ClearWindowIdleTime is in force.
        /// </summary>
        private bool windowIdleTimeReset;
        private bool displayIdleDisabled;
        private IConfigurationDataManager myConfigManager;
        private SettingsManager mySettingsManager;
        private IConversationManager myConversationManager;
        private static WindowsTimersUtil instance;
        /// <summary>
        /// Returns the previous execution state, or 0 on failure; a state set with ES_CONTINUOUS
        /// lasts until the next ES_CONTINUOUS call.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);


        #endregion
        #region Public Methods 
        /// <summary>
        /// The bootstrapper is used only when no instance exists; later calls ignore it until
        /// ClearInstance resets the field.
        /// </summary>
        public static WindowsTimersUtil getInstance(IBootstrapper bootStrapper)
        {
            if (instance == null)
            {
                instance = new WindowsTimersUtil(bootStrapper);
            }
            return instance;
        }
        public static void ClearInstance()
        {
            instance = null;
        }

        #endregion  

        #region Private Methods 
        /// <summary>
        /// Shared by every SetThreadExecutionState call and idle-flag change, so clear and restore
        /// steps never interleave.
        /// </summary>
        private object SetThreadExecutionStateLock = new object();  

        private WindowsTimersUtil(IBootstrapper bootStrapper)
        {
            mySettingsManager = bootStrapper.SettingsManager;
            myConversationManager = bootStrapper.ConversationManager;
            myConfigManager = bootStrapper.ConfigurationDataManager;
        }

        public void ClearWindowIdleTime()
        {
            lock (SetThreadExecutionStateLock)
            {
                if (!windowIdleTimeReset)
                {
                    // A failed call (0) leaves the flag false, so the next call retries; after a
                    // success, repeated calls do nothing until a restore.
                    uint ret = SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_CONTINUOUS);
                    if (ret != 0)
                    {
                        windowIdleTimeReset = true;
                    }
                }
            }   
        }

        public void RestoreWindowIdleTime(IConversation con)
        {
            lock (SetThreadExecutionStateLock)
            {
                if (windowIdleTimeReset)
                {
                    // con, the conversation being released, is skipped by reference; if any other
                    // listed conversation is still in a call, the state and flag stay as they are.
                    foreach (IConversation con1 in myConversationManager.GetConversationsInACall())
                    {
                        if (con != con1)
                        {
                            if (AddinConversationState.isInACall(con1.State))
                            {
                                return;
                            }
                        }
                    }
                    // ES_CONTINUOUS alone drops the continuous requirements set earlier.
                    uint ret = SetThreadExecutionState(ES_CONTINUOUS);
                    if (ret != 0)
                    {
                        windowIdleTimeReset = false;
                    }
                }
            }
        }
        #endregion

        #region Public Attributes
        /// <summary>
        /// Write-only switch: true restores the display idle timer, and false stops it.
        /// </summary>
        public bool DisplayIdleTimer
        {
            set
            {
                if (value == true)
                {
                    RestoreDisplayIdle();
                }
                else
                {
                    ClearDisplayIdleTimer();
                }

            }
        }

        #endregion  
        #region Private Attributes

        #endregion  
        #region Public Methods 
        public void ClearDisplayIdleTimer()
        {
            lock (SetThreadExecutionStateLock)
            {
                // Acts only when the video setting asks to disable the screen saver and the
                // display is not already held on.
                if (mySettingsManager.VideoSetting.DisableScreenSaver == true && displayIdleDisabled == false)
                {
                    displayIdleDisabled = (0 != SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_CONTINUOUS | ES_DISPLAY_REQUIRED));
                    if (displayIdleDisabled == true)
                    {
                        Logger.Debug(LOGTAG + "ClearDisplayIdleTimer Display idle timer clear ok ");
                    }
                    else
                    {
                        Logger.Debug(LOGTAG + "ClearDisplayIdleTimer Display idle timer clear problem ");
                    }
                    // Runs even when SetThreadExecutionState returned 0.
                    DisableScreenSaver();
                }
            }
        }

        public void RestoreDisplayIdle()
        {
            lock (SetThreadExecutionStateLock)
            {
                if (displayIdleDisabled == true)
                {
                    // While a call still holds the system awake, reissuing system-required drops
                    // only the display requirement; otherwise everything is released.
                    if (windowIdleTimeReset == true)
                {
                    uint ret = SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_CONTINUOUS);
                    if (ret != 0)
                    {
                        Logger.Debug(LOGTAG + "RestoreDisplayIdle system required timer restore ok ");
                    }
                    else
                    {
                        Logger.Debug(LOGTAG + "RestoreDisplayIdle system required timer restore problem ");
                    }

                   
                }
                else
                    {
                        uint ret = SetThreadExecutionState(ES_CONTINUOUS);
                        if (ret != 0)
                        {
                            Logger.Debug(LOGTAG + "RestoreDisplayIdle windows timer restore ok ");
                        }
                        else
                        {
                            Logger.Debug(LOGTAG + "RestoreDisplayIdle windows timer restore problem ");
                        }
                    }
                // The screen saver is restored and the flag cleared even if the call above failed.
                EnableScreenSaver();
                displayIdleDisabled = false;
            }
            }
        }

        /// <summary>
        /// Undoes DisableScreenSaver by the same route: a GPO flag that was switched off is
        /// switched back on, and otherwise the saved screenSaverActive value is reapplied.
        /// </summary>
        private void EnableScreenSaver()
        {
            if (screenSaverGPOEnabled)
            {
                myConfigManager.IsScreensaverGPOEnabled = true;
                screenSaverGPOEnabled = false;
            }
            else
            {
                SetScreensaverEnabled(screenSaverActive);
            }
        }

        private void DisableScreenSaver()
        {
            // Example: with the GPO flag on, screenSaverGPOEnabled becomes true and the config
            // flag false, with no system call. With it off, IsScreensaverSet is saved and the
            // screen saver is turned off through SystemParametersInfo.
            if (myConfigManager.IsScreensaverGPOEnabled)
            {
                screenSaverGPOEnabled = true;
                myConfigManager.IsScreensaverGPOEnabled = false;
            }
            else
            {
                screenSaverActive = myConfigManager.IsScreensaverSet;
                SetScreensaverEnabled(false);
            }
        }

        private void SetScreensaverEnabled(bool bEnabled)
        {
            Logger.Debug(LOGTAG + "SetScreenSaverEnabled to " + bEnabled);
            // A false return is only logged.
            if (!NativeMethods.SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, bEnabled, 0, 0))
            {
                Logger.Debug(LOGTAG + "Failed to SetScreenSaver to" + bEnabled);
            }
        }
        #endregion
    }
}
