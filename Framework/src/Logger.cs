/*
 * Appends timestamped, thread-tagged lines to one log file under a shared lock. The file is
 * renamed to a timestamped name at Initialize and again when it reaches 2,000,000 bytes, and
 * Enable prunes old .log files from the directory. Initialize must run before UpdateLogFile,
 * because writes use the LogDir and LogFile it sets. Debug writes only when SetToDebug is true,
 * except the overload taking an exception, which always writes. A write failure gets one retry and
 * is then swallowed, while OutOfMemoryException is rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;


namespace Framework

{
    public class Logger
    {
        /// <summary>
        /// Default prefix, replaced in Initialize; it carries its own leading path separator.
        /// </summary>
        private static string logFilePrefix = "\\MC Add-in";
        private const long MaxLogFileSize = 2000000;    // begin a new log file when reaching this size in bytes
        /// <summary>
        /// Pruning threshold for the total size of .log files in LogDir, checked by Enable.
        /// </summary>
        private const long MaxLogDirSize = 15000000;
        private static string logDir;
        private static string logFile;
        private const string logFileSuffix = ".log";
        /// <summary>
        /// Shared by every UpdateLogFile call, so appends, size checks and rolls from different
        /// threads do not interleave.
        /// </summary>
        private static Object logLock = new Object();

        private static Boolean setToDebug = false;

        private Logger() { }

        /// <summary>
        /// Points LogDir at a log folder beside the executing assembly, leaving LogFile unchanged.
        /// </summary>
        public static void SetTestingLogDir()
        {
            Logger.LogDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\log\\";
        }

        public static void Initialize(String prefix)
        {
            // Which application-data subfolder is used depends only on whether the prefix contains
            // a fixed substring; either way, LogDir ends with a separator.
            if (prefix.Contains("Lync"))
            {
                Logger.LogDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galdevia"), "Galdevia Microsoft Lync Integration") + "\\log\\";

            }
            else
            {
                Logger.LogDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galdevia"), "Galdevia MC Add-in") + "\\log\\";
            }

            // An empty prefix stops after setting LogDir, so LogFile keeps its earlier value and
            // no roll or banner happens.
            if (String.IsNullOrEmpty(prefix))
            {
                return;
            }

            Logger.logFilePrefix = "\\" + prefix;
            Logger.LogFile = Logger.LogDir + Logger.logFilePrefix + Logger.logFileSuffix;

            // Rolling before the first write moves the previous run's log aside, so each start
            // begins with a fresh file.
            rollLogFile();

            Logger.UpdateLogFile("");
            Logger.UpdateLogFile("   #########################################################  ");
        }

        /// <summary>
        /// Renames the current log to prefix.stamp.log, where the colons and the space in the
        /// "yyyy-MM-dd HH:mm:ss.fff" stamp become hyphens, and the next append creates a new file.
        /// A failure is noted in the log file if possible and otherwise ignored.
        /// </summary>
        private static void rollLogFile()
        {


            try
            {
                String dateTimeAndBang = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}{1}", DateTime.Now, String.Empty);
                String dateTimeHyphened = dateTimeAndBang.Replace(':', '-');
                dateTimeHyphened = dateTimeHyphened.Replace(' ', '-');
                if (File.Exists(Logger.LogFile))
                {
                    File.Move(Logger.LogFile, Logger.LogDir + Logger.logFilePrefix + "." + dateTimeHyphened + Logger.logFileSuffix);
                }




            }
            catch (OutOfMemoryException) { throw; }
            catch (Exception e)
            {
                try
                {
                    File.AppendAllText(Logger.LogFile, "retry due to logfile exception. " + e.Message);
                }
                catch (OutOfMemoryException) { throw; }
                catch (Exception) { }
            }
        }


        public static String LogDir
        {
            get { return logDir; }
            set { logDir = value; }
        }

        public static String LogFile
        {
            get { return logFile; }
            set { logFile = value; }
        }

        public static Boolean SetToDebug
        {
            get { return setToDebug; }
            set { setToDebug = value; }
        }

        /// <summary>
        /// Writes string (with timestamp) to the log file
        /// </summary>
        /// <param name="msg">String</param>
        public static void UpdateLogFile(String msg)
        {
            // The managed thread id begins every line, so output from different threads can be
            // told apart.
            int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            String message =  currentThreadId + " " + msg;

            lock (logLock)
            {
                // Runs inside the lock before each write, so a removed log folder is recreated.
                Utilities.CreateDirectoryIfNeeded(Logger.LogDir);

                try
                {
                    // Building the String
                    String logMessage = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}" + Environment.NewLine, DateTime.Now, message);

                    // File handline code
                    File.AppendAllText(Logger.LogFile, logMessage);

                    FileInfo logFileInfo = new FileInfo(Logger.LogFile);

                    long fileSize;
                    fileSize = logFileInfo.Length;

                    // The size is checked after the append, so the rolled file keeps the line that
                    // crossed 2,000,000 bytes.
                    if (fileSize >= MaxLogFileSize)
                    {
                        Logger.rollLogFile();
                    }
                }
                catch (OutOfMemoryException) { throw; }
                catch (Exception e)
                {
                    // The fallback rebuilds the line and appends it after the exception text,
                    // ignoring any second failure.
                    String logMessage = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}" + Environment.NewLine, DateTime.Now, message);

                    try
                    {
                        File.AppendAllText(Logger.logFile, "retry due to logfile exception. " + e.Message + "\n\t" + logMessage);
                    }
                    catch (OutOfMemoryException) { throw; }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Should be called on Shutdown to delete excessive log history
        /// </summary>
        public static void Enable()
        {
            Int64 bytesDeleted;
            Int64 directorySizeGuess = 0;
            Int64 directorySize;

            // Check to see if the log directory is bigger than "MaxLogDirSize"
            directorySize = Utilities.GetDirectorySize(Logger.LogDir, Logger.logFileSuffix);

            if (MaxLogDirSize < directorySize)
            {
                Logger.UpdateLogFile("Log directory pruning required. Size: " + directorySize);
                while (MaxLogDirSize < directorySize)
                {
                    bytesDeleted = Utilities.DeleteOldestFile(Logger.LogDir, Logger.logFileSuffix, "Logger: ");
                    // The size is estimated by subtracting each deleted file's reported bytes
                    // rather than by remeasuring. For example, 16,000,000 minus a 1,500,000-byte
                    // oldest file gives 14,500,000, and the loop stops.
                    directorySizeGuess = directorySize - bytesDeleted;
                    directorySize = directorySizeGuess;
                }
            }
            else
            {
                Logger.UpdateLogFile("Log directory pruning not required. Size: " + directorySize);
            }
        }

        public static void Debug(String msg)
        {
            if (Logger.SetToDebug)
            {
                Logger.UpdateLogFile("Debug " + msg);
            }
        }

        /// <summary>
        /// This overload always logs: with debug on, it adds the "Debug" tag and stack trace;
        /// otherwise it writes only the message and the exception's type and text.
        /// </summary>
        public static void Debug(String msg, Exception ex)
        {

            if (Logger.SetToDebug)
            {
                Logger.UpdateLogFile("Debug " + msg + "\r\n?" + ex.GetType() + " " + ex.Message + "\r\n" + ex.StackTrace);
            }
            else
            {
                Logger.UpdateLogFile(msg + "\r\n?" + ex.GetType() + " " + ex.Message);
            }
        }
    }
}
