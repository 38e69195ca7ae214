using System;
using System.Text;

using Microsoft.Win32;

namespace Framework
{
    /// <summary>
    /// This class is used to store all the account information related to the IPOIC phone stack
    /// </summary>
    public sealed class AccountManager
    {
        /// <summary>
        /// Must be set through SetConfigurationDataManager before SetUserAccount, SetServerList or
        /// ToString, which read SystemType from it.
        /// </summary>
        IConfigurationDataManager myConfigurationDataManager;
        /// <summary>
        /// Set to true when a server list change is queued. ClearServerUpdates does not reset it.
        /// </summary>
        public bool UserUpdatedServerList { get; set; }
        /// <summary>
        /// Pending settings to push to the server, keyed by setting name. Each key holds only its
        /// latest value.
        /// </summary>
        private StringStringDictionary serverUpdates = new StringStringDictionary();
        private string userAccount = String.Empty;
        private string userPassword = String.Empty;
        private string serverList = String.Empty;
        /// <summary>
        /// Public fields: assigning domain or port directly queues no server update, unlike
        /// SetDomain and SetPort.
        /// </summary>
        public string domain = String.Empty;
        public string port = DEFAULT_PORT;
        private AccountManager()
        {
        }
        private const String DEFAULT_PORT = "8080";

        public void SetConfigurationDataManager(IConfigurationDataManager configurationDataManager)
        {
            this.myConfigurationDataManager = configurationDataManager;
        }

        /// <summary>
        /// Single instance, created at type initialization; the private constructor prevents any
        /// other.
        /// </summary>
        static readonly AccountManager instance = new AccountManager();

        /// <summary>
        /// Gets the instance of the Account Manager.
        /// </summary>
        /// <value>The instance.</value>
        public static AccountManager Instance
        {
            get
            {
                return instance;
            }
        }


        /// <summary>
        /// This method is used to set the user account e.g name@mydomain.com
        /// </summary>
        /// <param name="value">String containing name@mydomain.com</param>
        /// <param name="updateServer">true if the server needs to be updated for this setting</param>
        public void SetUserAccount(string value, bool updateServer)
        {
            // if the TYpe of server is CS1000 we cannot handle full domain as user name i.e name@mydomain.com
            // currently CS1000 does not support authentication of this type. 
            // So we need to strip away the domain part of the text and only retain the user name

            if (myConfigurationDataManager.SystemType == "CS1000")
            {
                if (value.IndexOf('@') > 0)
                {
                    userAccount = value.Substring(0, value.IndexOf('@'));
                }
                else
                {
                    userAccount = value;
                }
            }
            else
            {
                userAccount = value;
            }

            if (updateServer)
            {
                // The queued value is the stripped name, not the text passed in.
                this.AddToServerUpdates("SipUserAccount", userAccount);
            }
        }

        /// <summary>
        /// This method gets the user account from the phone stack - name@mydomain.com
        /// </summary>
        /// <returns>the user account</returns>
        public string GetUserAccount()
        {
            return this.userAccount;
        }

        /// <summary>
        /// This method is used to set the user password
        /// </summary>
        /// <param name="value">password</param>
        /// <param name="updateServer">true if the server needs to be updated for this setting</param>
        public void SetUserPassword(string value, bool updateServer)
        {
            userPassword = value;

            if (updateServer)
            {
                this.AddToServerUpdates("SipUserPassword", userPassword);
            }
        }

        /// <summary>
        /// This method is used to retrieve the user password from the phone stack
        /// </summary>
        /// <returns>This returns the user password</returns>
        public string GetUserPassword()
        {
            return userPassword;
        }

        /// <summary>
        /// This method is used to set the server list in the account manager.
        /// </summary>
        /// <param name="value">The server list e.g "myserver.mydomain"</param>
        /// <param name="updateServer">true if the server needs to be updated for this setting</param>
        public void SetServerList(string value, bool updateServer)
        {
            serverList = value;
            if (updateServer)
            {
                // The same list is queued under a different key per system type: SipControllerList
                // on CS1000, SipProxyServerList otherwise.
                if (myConfigurationDataManager.SystemType == "CS1000")
                {
                    this.AddToServerUpdates("SipControllerList", serverList);
                }
                else
                {
                    this.AddToServerUpdates("SipProxyServerList", serverList);
                }
                UserUpdatedServerList = true;
            }
        }

        /// <summary>
        /// This method is used to get the current server list available in the System
        /// </summary>
        /// <returns>This method returns the server List</returns>
        public string GetServerList()
        {
            return serverList;
        }

        /// <summary>
        /// This method is used to set the domain with in the phone stack
        /// </summary>
        /// <param name="value">The value of the domain</param>
        /// <param name="updateServer">true if the server needs to be updated for this setting</param>
        public void SetDomain(string value, bool updateServer)
        {
            domain = value;

            if (updateServer)
            {
                this.AddToServerUpdates("SipDomain", domain);
            }
        }

        /// <summary>
        /// This method returns the domain from the phone stack
        /// </summary>
        /// <returns>returns the domain</returns>
        public string GetDomain()
        {
            return domain;
        }

        public void SetPort(String value, bool updateServer)
        {
            port = value;
            if (updateServer)
            {
                this.AddToServerUpdates("Port", port);
            }
        }

        public string GetPort()
        {
            return port;
        }

        public bool UpdateServer()
        {
            return serverUpdates.Count > 0;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so ClearServerUpdates empties what the caller
        /// holds.
        /// </summary>
        public StringStringDictionary GetServerUpdates()
        {
            return serverUpdates;
        }

        public void ClearServerUpdates()
        {
            serverUpdates.Clear();
        }

        private void AddToServerUpdates(string key, string value)
        {
            // Null keys are ignored; null values are still queued.
            if (key == null)
            {
                return;
            }
            // Removing first makes the latest value for a key win.
            if (serverUpdates.ContainsKey(key))
            {
                serverUpdates.Remove(key);
            }
            serverUpdates.Add(key, value);
        }

        /// <summary>
        /// The password is never included, and the domain appears only on CS1000.
        /// </summary>
        public override string ToString()
        {

            StringBuilder strBld = new StringBuilder("Account Manager - UserAccount: ");
            strBld.Append(this.userAccount);
            strBld.Append(" ServerList: ");
            strBld.Append(this.serverList);

            if (myConfigurationDataManager.SystemType == "CS1000")
            {
                strBld.Append(" Domain: ");
                strBld.Append(this.domain);
            }
            return strBld.ToString();

        }
    }
}
