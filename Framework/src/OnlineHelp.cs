using System;
using System.Linq;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Automation;
using Microsoft.Win32;
using System.Reflection;

namespace Framework
{
    public static class OnlineHelp
    {
        static string LOGTAG = "OnlineHelp: ";
        /// <summary>
        /// Part names are mapped onto these characters so that package URIs become flat file names
        /// inside the help folder.
        /// </summary>
        static char[] invalidChars = Path.GetInvalidFileNameChars();
        static string defaultLocale = "en-US";
        static string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static void LaunchHelp(IBootstrapper bootstrapper)
        {
            if (!HtmlViewerExists())
            {
                Logger.UpdateLogFile(LOGTAG + "Viewer for .html files not defined, unable to launch help");
                return;
            }

            string locale = bootstrapper.LanguageManager.CurrentUICultureName;
            string path = HelpFilePath(locale);

            try
            {
                // file:// protocol is necessary for index.html to be interpreted locally; otherwise
                // windows considers it a non-file protocol and launches IE presenting a security warning
                using (Process.Start(@"file:///" + path + "index.html"))
                {
                    Logger.Debug(LOGTAG + "Help page loaded." + @"file:///" + path + "index.html");
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.UpdateLogFile(LOGTAG + "HelpButton_Click; path=" + path + "\n" + e);
             
                bootstrapper.PopupManager.ShowErrorMsg(bootstrapper.LanguageManager.GetDisplayText("String_HelpUnavailable"));
            }
        }

        /// <summary>
        /// A URI of "/a/b.htm" becomes "a_b.htm". The leading slashes are trimmed, and path
        /// separators and other invalid characters become '_', so every part lands directly in the
        /// help folder.
        /// </summary>
        static string CreateFilenameFromUri(Uri uri)
		{
			string name = uri.OriginalString.TrimStart(new char[] { '/' });
			StringBuilder filename = new StringBuilder(name.Length);

			foreach (char c in name)
			{
				// Invalid chars from the type "http://schemas.microsoft.com/package/2005/02/opc-sign/signature"
				// could not be used as a filename and therefore need to be escaped.
				filename.Append((Array.IndexOf(invalidChars, c) < 0) ? c : '_');
			}

			return filename.ToString();
		}

        /// <summary>
        /// Only checks that a .html class is registered, not that the handler it points to can run.
        /// </summary>
        public static bool HtmlViewerExists()
        {
            // open the value from the default windows handler for .html files
            using (RegistryKey reg = Registry.ClassesRoot.OpenSubKey(".html"))
            {
                return (reg != null);
            }
        }

        // checks full path: baseDir + locale + "help" (no locale folder for the default locale en-US)
        // 1. if index.html exists for locale then return locale path
        // 2. if it does not exist, install the help package found in that folder and return the path
        // 3. otherwise return null
        public static string HelpFilePath(string locale)
        {
            string normalizedLocale = SettingsWindow.NormanizeLocaleFormat(locale);
            // The en-US help lives in baseDir\help\, and other locales in baseDir\<locale>\help\.
            // The trailing backslash lets file names be added by simple concatenation.
            string path = baseDir + "\\" + (normalizedLocale == defaultLocale ? string.Empty : normalizedLocale + "\\") + "help\\";

            try
            {
                if (Directory.Exists(path))
                {
                    // Does the initial help file exist?
                    if (File.Exists(path + "index.html"))
                    {
                        return path;
                    }

                    // Otherwise look for the help package and install it
                    string sourceFile = string.Empty;
                    // The first package file found that matches the name pattern is used. The
                    // order follows the directory listing.
                    foreach (FileInfo info in new DirectoryInfo(path).GetFiles())
                    {
                        string filename = info.Name;
                        if (filename.StartsWith("NN10850") && filename.EndsWith(".zip"))
                        {
                            sourceFile = path + filename;
                            break;
                        }
                    }

                    // An empty sourceFile means no package was found. File.Exists returns false
                    // for it, so no install is attempted.
                    if (File.Exists(sourceFile))
                    {
                        // assume enough for now. Should be size of package (~383k) + unzipped files (~2.4M)
                        long requiredBytes = 500000;
                        // The drive is taken from the first two characters, as in "C:". This
                        // assumes baseDir is a drive-letter path.
                        long freeBytes = new DriveInfo(baseDir.Substring(0, 2)).AvailableFreeSpace;
                        if (freeBytes < requiredBytes)
                        {
                            Logger.UpdateLogFile(LOGTAG + "Insufficient free space to install help files; free=" + freeBytes + "; path=" + path);
                        }
                        else
                        {
                            using (Package cabinet = Package.Open(sourceFile, FileMode.Open, FileAccess.Read))
                            {
                                foreach (PackagePart part in cabinet.GetParts())
                                {
                                    string component = Path.Combine(path, CreateFilenameFromUri(part.Uri));

                                    using (Stream sourceStream = part.GetStream(FileMode.Open, FileAccess.Read))
                                    using (FileStream destinationStream = File.OpenWrite(component))
                                    {
                                        byte[] buffer = new byte[4096];
                                        int read;

                                        while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            destinationStream.Write(buffer, 0, read);
                                        }
                                    }
                                }
                            }
                            // Returned without checking that index.html was among the extracted
                            // parts.
                            return path;
                        }
                    }
                }
                Logger.UpdateLogFile(LOGTAG + "Help files not found; path=" + path);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.UpdateLogFile(LOGTAG + "Failed to install help files; path=" + path + "\n" + e);
            }

            // Null means no help is available. LaunchHelp then builds a path without a directory,
            // the start fails, and the catch shows the unavailable message.
            return null;
        }
    }
}
