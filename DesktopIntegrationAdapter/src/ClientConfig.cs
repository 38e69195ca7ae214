/*
 * Carries connection and client settings as settable string, bool and int properties. The
 * parameterless constructor fills in defaults, and the full constructor chains to it before
 * assigning its own arguments.
 */
namespace DesktopIntegration.Adapter
{
    public class ClientConfig
    {
        public string uName { get; set; }
        public string extn { get; set; }
        public string password { get; set; }
        public string server { get; set; }
        public string port { get; set; }
        public string applicationID { get; set; }
        public string BridgeNumber { get; set; }
        public string appVersion { get; set; }
        public string serverVersion { get; set; }
        public string localPort { get; set; }
        public bool UseWebSocketsForEventDelivery { get; set; }
        public string switchIPAddress { get; set; }
        public bool LogoutOnHeartbeatFailure { get; set; }
        public int ObtainContactsFromSwitch { get; set; }

        /// <summary>
        /// Runs the parameterless constructor first, so serverVersion, localPort,
        /// UseWebSocketsForEventDelivery, LogoutOnHeartbeatFailure and ObtainContactsFromSwitch
        /// keep their defaults; extn is never set here and stays null.
        /// </summary>
        public ClientConfig(string name,
                                  string pwd,
                                  string serverIP,
                                  string portNum,
                                  string applicationName,
                                  string bridgeNumber, string clientVersion, string ipoIP)
            : this()
        {
            uName = name;
            password = pwd;
            server = serverIP;
            port = portNum;
            applicationID = applicationName;
            BridgeNumber = bridgeNumber;
            appVersion = clientVersion;
            switchIPAddress = ipoIP;
        }

        /// <summary>
        /// Leaves uName, extn, password, server, port and applicationID null, while every other
        /// string property starts empty.
        /// </summary>
        public ClientConfig()
        {
            BridgeNumber = string.Empty;
            appVersion = string.Empty;
            serverVersion = string.Empty;
            localPort = string.Empty;
            UseWebSocketsForEventDelivery = true;
            switchIPAddress = string.Empty;
            LogoutOnHeartbeatFailure = false;
            ObtainContactsFromSwitch = 1; // default value
        }
    }
}
