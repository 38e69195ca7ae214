/*
 * Resolves the UI language once at construction and then serves localized display strings from the
 * assembly's embedded string resources. The constructor checks the operating system and then calls
 * loadResources. loadResources first lets overloadLocale replace the current thread's UI and
 * formatting cultures with a language stored in CultureInfo.xml, and only then creates the
 * ResourceManager. The culture properties read the culture captured during that step.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Xml.Linq;
using System.Text;
using Framework;

namespace LyncAddin
{
    public class LanguageManager : ILanguageManager
    {
        private ResourceManager rm;
        /// <summary>
        /// Holds the culture from overloadLocale, or the thread's UI culture at construction if no
        /// override was applied.
        /// </summary>
        private CultureInfo currentUICulture;
        private bool isWindows7 = false;

        public LanguageManager()
        {
            if(Utilities.IsOSWindows7OrNewer)
            {
                isWindows7 = true;
            }

            rm = loadResources();
        }

        public string GetDisplayText(string key)
        {
            if (isWindows7)
            {
                // GetString without a culture argument looks up by the calling thread's current UI
                // culture. A missing key yields null, which NormalizeForW7 passes through
                // unchanged.
                return NormalizeForW7(rm.GetString(key));
            }
            else
            {
                return rm.GetString(key);
            }
        }

        private ResourceManager loadResources()
        {
            currentUICulture = Thread.CurrentThread.CurrentUICulture;
            // This must run before the ResourceManager is used, so that lookups on this thread
            // resolve against the overridden UI culture.
            overloadLocale(ref currentUICulture);

            rm = new ResourceManager("LyncAddin.Strings", Assembly.GetExecutingAssembly());

            Logger.UpdateLogFile("ResourceManager GaldeviaRFCCBar.Strings loaded.");
            // The result is discarded. The lookup makes any failure to find the string resources
            // show up during construction rather than at the first display request.
            rm.GetString("String_MakeCall");

            return rm;
        }

        /// <summary>
        /// A missing file leaves ci untouched. A missing Lang element or an unknown culture name
        /// throws, goes to Debug.Fail and is swallowed, so the thread keeps its culture.
        /// </summary>
        private static void overloadLocale(ref CultureInfo ci)
        {
            try
            {
                XElement xe = MicroDB.Instance.Open("CultureInfo.xml");

                if (xe != null)
                {
                    String lang = xe.Element("Lang").Value;
                    ci = new System.Globalization.CultureInfo(lang);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                    Logger.UpdateLogFile("Updated Current UI Culture to " + System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                    Logger.UpdateLogFile("Current Culture " + System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                }
            }
            catch (OutOfMemoryException)
            {
                System.Diagnostics.Debug.Fail("LanguageManager: overloadLocale", "OutOfMemoryException");
                throw;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.Fail("LanguageManager: overloadLocale", ex.Message);
            }
        }

        public string CurrentUICultureName
        {
            get { return currentUICulture.Name; }
        }

        public bool CurrentUICultureIsGerman
        {
            get 
            {
                // This is an exact, case-sensitive match, so "de-DE" gives false.
                return currentUICulture.Name == "de";
            }
        }

        public bool CurrentUICultureIsChinese
        {
            get
            {
                // The match ignores case, so "zh-CN" is true and "zh-TW" is false.
                return currentUICulture.Name.ToLower() == "zh-cn";
            }
        }

        /// <summary>
        /// Normalize strings for W7 format
        /// </summary>
        /// <param name="normalized"></param>
        /// <returns></returns>
        public string NormalizeForW7(string normalized)
        {
            if (normalized == null) return normalized;

            while (normalized.Contains(Environment.NewLine)) normalized = normalized.Replace(Environment.NewLine, " ");
            while (normalized.Contains("  ")) normalized = normalized.Replace("  ", " ");
            return normalized;
        }
    }
}
