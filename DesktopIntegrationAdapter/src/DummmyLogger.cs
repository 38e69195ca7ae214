namespace DesktopIntegration.Adapter
{
    using System;

    /// <summary>
    /// Implementation of ILogger which just returns empty string & doesn't log anywhere.
    /// </summary>
    /// <seealso cref="DesktopIntegration.Adapter.ILogger" />
    public class DummmyLogger : ILogger
    {
        /// <summary>
        /// The instance
        /// </summary>
        private static ILogger instance = null;
        /// <summary>
        /// The lock object
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Gets the instance of DummmyLogger
        /// </summary>
        public static ILogger Instance
        {
            // Lazily created with a double-checked lock. All callers share this instance, so
            // ClassType holds whichever type was set last.
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new DummmyLogger();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the type of the class.
        /// </summary>
        /// <value>
        /// The type of the class.
        /// </value>
        public Type ClassType
        {
            get; set;
        }

        /// <summary>
        /// Logs the critical.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="errorMessage">error message being logged.</param>
        /// <param name="additionalInfo">any error message information to be passed as part of variable arguments.</param>
        /// <returns>
        /// returns <c>String.Empty</c> as it doesn't log
        /// </returns>
        public string LogCritical(string method, string errorMessage, params object[] additionalInfo)
        {
            // Every Log method discards its arguments, returns string.Empty and never throws, even
            // for null input.
            return string.Empty;
        }

       
        public string LogDebug(string method, string message = "")
        {
            return string.Empty;
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="errormessage">error message being logged.</param>
        /// <param name="additionalInfo">any error message information to be passed as part of variable arguments.</param>
        /// <returns>
        /// returns <c>String.Empty</c> as it doesn't log
        /// </returns>
        public string LogError(string method, string errormessage, params object[] additionalInfo)
        {
            return string.Empty;
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="message">message to be logged.</param>
        /// <returns>
        /// returns <c>String.Empty</c> as it doesn't log
        /// </returns>
        public string LogInfo(string method, string message)
        {
            return string.Empty;
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="method">name of the function which is logging the error being passed externally since author might want to log without worrying about what method name would be called.</param>
        /// <param name="message">message to be logged.</param>
        /// <returns>
        /// returns <c>String.Empty</c> as it doesn't log
        /// </returns>
        public string LogWarning(string method, string message)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [debuglogging enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [debuglogging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool DebugloggingEnabled
        {
            // These properties are stored only to satisfy ILogger; nothing here uses them.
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
    }
}
