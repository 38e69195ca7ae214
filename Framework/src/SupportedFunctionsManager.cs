/*
 * Keeps the set of call functions the installation enables and answers membership queries on it.
 * GetConfiguredFunctions picks the 64-bit or 32-bit HKLM path and reads a list separated by commas
 * or semicolons. It then replaces the whole set at once. Until it runs, and whenever the value is
 * absent, empty or unreadable, every name in AllFunctions is enabled. isThisFuctionEnabled matches
 * names case-insensitively.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Framework
{
    /// <summary>
    /// The call functions the installation offers. GetConfiguredFunctions reads them once at start
    /// from the application key's SupportedFunctions value (names separated by commas, like
    /// SupportedProviders); with no such value every call function is offered.
    /// </summary>
    public static class SupportedFunctionsManager
    {
        private const string LOGTAG = "SupportedFunctionsManager: ";
        private const string SUPPORTED_FUNCTIONS = "SupportedFunctions";

        private static readonly string[] AllFunctions =
        {
            Constants.AnswerCall, Constants.RedirectCall, Constants.HoldCall, Constants.RetrieveCall,
            Constants.EndCall, Constants.DTMF, Constants.Mute, Constants.SpeakerVolumeControl
        };

        /// <summary>
        /// The set starts full, so any query made before GetConfiguredFunctions sees every function
        /// enabled.
        /// </summary>
        private static HashSet<string> configuredFunctions = new HashSet<string>(AllFunctions, StringComparer.OrdinalIgnoreCase);

        public static void GetConfiguredFunctions()
        {
            HashSet<string> functions = new HashSet<string>(AllFunctions, StringComparer.OrdinalIgnoreCase);
            try
            {
                string path = PlatformHelper.Is64BitOperatingSystem() ? Constants.LYNCADDIN_X64_REGISTRY_PATH : Constants.LYNCADDIN_REGISTRY_PATH;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    string value = (key == null) ? null : key.GetValue(SUPPORTED_FUNCTIONS) as string;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A configured value replaces the defaults entirely. Names outside
                        // AllFunctions are accepted, and any function not listed is disabled.
                        functions.Clear();
                        // For example, "Hold; EndCall ," yields Hold and EndCall after splitting
                        // and trimming.
                        foreach (string function in value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            functions.Add(function.Trim());
                        }
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is rethrown, while any other failure is logged and the default
                // full set is kept.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "GetConfiguredFunctions - reading the registry failed, offering every function", ex);
            }
            // The set is built locally and swapped in with one assignment, so readers see either
            // the old set or the new one, never a half-filled one.
            configuredFunctions = functions;
            Logger.Debug(LOGTAG + "Configured functions: " + string.Join(", ", functions));
        }

        public static bool isThisFuctionEnabled(string function)
        {
            // A null or empty name is never enabled.
            return !string.IsNullOrEmpty(function) && configuredFunctions.Contains(function);
        }
    }
}
