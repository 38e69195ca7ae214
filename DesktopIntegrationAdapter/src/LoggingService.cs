namespace DesktopIntegration.Adapter
{
    using System;
    /// <summary>
    /// Class which returns an Implementation of ILogger based on the application name.
    /// </summary>
    public class LoggingService
    {
        /// <summary>
        /// Gets the Logger for the given application name.
        /// </summary>
        /// <param name="type">type of class which wants to use the logger.</param>
        /// <param name="applicationName">name of the application which wants to use the logger.</param>
        /// <returns>returns an Implementation of OnexAdapterLogger, or DummmyLogger for other applications.</returns>
        public static ILogger GetLogger(Type type, string applicationName)
        {
            // && binds tighter than ||. Only "GaldeviaIPOLyncAddinPHX" and "ForUnitTestOnly" get
            // OnexAdapterLogger, while null or any other name gets DummmyLogger.
            if (applicationName==null || applicationName != "GaldeviaIPOLyncAddinPHX" && applicationName != "ForUnitTestOnly")
            {
                DesktopIntegration.Adapter.DummmyLogger.Instance.ClassType = type;
                return DesktopIntegration.Adapter.DummmyLogger.Instance;
            }
            else
            {
                // Both loggers are singletons, so setting ClassType here changes it for every
                // holder of the instance.
                OnexAdapterLogger.GetInstance(applicationName).ClassType = type;
                return OnexAdapterLogger.GetInstance(applicationName);
            }
        }
    }
}
