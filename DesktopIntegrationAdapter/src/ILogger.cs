namespace DesktopIntegration.Adapter
{
    using System;

    /// <summary>
    /// Logging of the adapter classes; LoggingService hands out OnexAdapterLogger or DummmyLogger.
    /// </summary>
    public interface ILogger
    {
        Type ClassType { get; set; }

        string LogDebug(string method, string message = "");

        string LogError(string method, string errormessage, params object[] additionalInfo);

        string LogInfo(string method, string message);

        string LogWarning(string method, string message);

        bool DebugloggingEnabled { get; set; }

        string SessionId { get; set; }
    }
}
