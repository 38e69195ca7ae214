namespace DesktopIntegration.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Framework;


    /// <summary>
    /// OnexAdapter logger class which writes through the Framework logger.
    /// </summary>
    /// <seealso cref="DesktopIntegration.Adapter.ILogger" />
    public class OnexAdapterLogger : ILogger
    {
        #region Private Members
        /// <summary>
        /// This is one instance per process. GetInstance ignores applicationName, so every caller
        /// shares this object and the ClassType that was set last.
        /// </summary>
        private static ILogger instance = null;
        private static readonly object lockObject = new object();
        /// <summary>
        /// This name is the prefix of every line written by this logger.
        /// </summary>
        private string EVENTLOGGINGLOGNAME = "OneXAdapter";
        private Type classType = typeof(Object);
        private Dictionary<string, object> errorInfo = new Dictionary<string, object>();
        private Dictionary<string, object> criticalErrorInfo = new Dictionary<string, object>();
        private List<string> tempStore = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="OnexAdapterLogger"/> class.
        /// </summary>
        private OnexAdapterLogger()
        {

        }
        #endregion

        /// <summary>
        /// Singleton Implementation for OnexAdapterLogger
        /// </summary>
        /// <param name="applicationName">Application name for which logger instance is to be created.</param>
        /// <returns>Instance of OnexAdapterLogger</returns>
        public static ILogger GetInstance(string applicationName)
        {
            // Double-checked lock so that only the first call pays for the lock.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new OnexAdapterLogger();
                    }
                }
            }
            return instance;
        }
        #region ILogger Implementation

        /// <summary>
        /// Gets or sets the type of the class on which you want to use the logger.
        /// </summary>
        /// <value>
        /// The type of the class.
        /// </value>
        public Type ClassType
        {
            get
            {
                return classType;
            }
            set
            {
                classType = value;
            }
        }

        /// <summary>
        /// Logs the critical.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="errorMessage">error message being logged.</param>
        /// <param name="additionalInformation">any error message information to be passed as part of variable arguments.</param>
        /// <returns>Full error message that was logged.</returns>
        public string LogCritical(string method, string errorMessage, params object[] additionalInformation)
        {
            try
            {
                // Entries are keyed by runtime type name, so of several strings only the first is
                // kept. A null element throws NullReferenceException, which is not caught here.
                criticalErrorInfo.Clear();
                foreach (object o in additionalInformation)
                {
                    if (!criticalErrorInfo.ContainsKey(o.GetType().Name))
                    {
                        criticalErrorInfo.Add(o.GetType().Name, o);
                    }
                }
                // For example: "OneXAdapter : CRITICAL: Critical Error found in
                // DesktopIntegration.Adapter.WebSocketService.Start : msg".
                string detailLog = EVENTLOGGINGLOGNAME + " : CRITICAL: Critical Error found in " + classType.ToString() + "." + method + " : " + errorMessage.Trim();


                Logger.UpdateLogFile(detailLog);
                return detailLog;
            }
            catch (IOException exp)
            {
                // Only IOException is caught; in that case the method returns an empty string
                // instead of the line.
                Trace.WriteLine("IOException in LogCritial. " + exp.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="errorMessage">error message being logged.</param>
        /// <param name="additionalInformation">any error message information to be passed as part of variable arguments.</param>
        /// <returns>
        /// Full error message that was logged.
        /// </returns>
        public string LogError(string method, string errorMessage, params object[] additionalInformation)
        {
            // Unlike LogCritical, any exception from writing the file propagates to the caller.
            errorInfo.Clear();
            foreach (object o in additionalInformation)
            {
                if (!errorInfo.ContainsKey(o.GetType().Name))
                {
                    errorInfo.Add(o.GetType().Name, o);
                }
            }
            string detailLog = EVENTLOGGINGLOGNAME + " : ERROR: Error found in " + classType.ToString() + "." + method + " : " + errorMessage.Trim();
            Logger.UpdateLogFile(detailLog);
            return detailLog;
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="message">message to be logged.</param>
        /// <returns>
        /// Full message that was logged.
        /// </returns>
        public string LogInfo(string method, string message)
        {
            // An empty message becomes " Entering " plus the method name, which Trim turns into
            // "Entering Start". A null message throws on Trim.
            string langMessage = message != string.Empty ? message : " Entering " + method;
            string infoLog = EVENTLOGGINGLOGNAME + " : INFO:" + classType.ToString() + "." + method + " : " + langMessage.Trim();
            // Info and debug lines go to Logger.Debug, while warnings, errors and critical
            // messages go to Logger.UpdateLogFile.
            Logger.Debug(infoLog);
            return infoLog;
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="message">message to be logged.</param>
        /// <returns>
        /// Full message that was logged.
        /// </returns>
        public string LogWarning(string method, string message)
        {
            string langMessage = message != string.Empty ? message : " Entering " + method;
            string warningLog = EVENTLOGGINGLOGNAME + " : WARNING:" + classType.ToString() + "." + method + " : " + langMessage.Trim();
            Logger.UpdateLogFile(warningLog);
            return warningLog;
        }

       
        /// <summary>
        /// With the default message the result is, for example, "OneXAdapter :
        /// DEBUG:DesktopIntegration.Adapter.WebSocketService.Start: Entering Start".
        /// </summary>
        public string LogDebug(string method, string message = "")
        {
            string langMessage = message != string.Empty ? message : " Entering " + method;
            string debugLog = EVENTLOGGINGLOGNAME + " : DEBUG:" + classType.ToString() + "." + method + ": " + langMessage.Trim();
            Logger.Debug(debugLog);
            return debugLog;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [debuglogging enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [debuglogging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool DebugloggingEnabled
        {
            // These properties only store values; no method of this class reads them.
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [event logging enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [event logging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool EventLoggingEnabled
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets maximum log duration value in hours.
        /// </summary>
        /// <value>
        /// The maximum log duration value in hours.
        /// </value>
        public string MaxLogDuration
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the maximum log size in KBs.
        /// </summary>
        /// <value>
        /// The maximum log size in KBs.
        /// </value>
        public int MaxLogSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the session identifier to track the logs for specific client session.
        /// </summary>
        /// <value>
        /// The session identifier.
        /// </value>
        public string SessionId
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the log path.
        /// </summary>
        /// <value>path to log file.</value>
        public string LogPath
        {
            get; set;
        }

        #endregion

    }
}
