using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The Lync client beside which the add-in runs: whether it runs and is signed in, its sign-out,
    /// its main window, the signed-in user's presence and numbers, and its conversation windows.
    /// </summary>
    public class LyncClientManager : IClientManager
    {
        private const string LOGTAG = "LyncClientManager: ";

        private IBootstrapper myBootstrapper;
        private LyncClient lyncClient;
        private LyncPresenceManager presenceManager;
        private LyncProcessManager processManager;
        private bool isCommunicatorSignedOut = true;
        private bool subscribedToLifeCycleEvents;

        public LyncClientManager(IBootstrapper bootstrapper)
        {
            myBootstrapper = bootstrapper;
            processManager = new LyncProcessManager(this);
        }

        /// <summary>
        /// Needs the contact and conversation managers of the bootstrapper, which are built after
        /// this one; the conversation manager gets the client's conversations here.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            presenceManager = new LyncPresenceManager(this, myBootstrapper.ConversationManager, (LyncAddinContactManager)myBootstrapper.ContactManager);
            if (ClientIsRunning())
            {
                ((LyncAddinConversationManager)myBootstrapper.ConversationManager).NativeConversationManager = lyncClient.ConversationManager;
            }
        }

        public bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");
            try
            {
                presenceManager.Enable();
                return ClientIsSignedIn();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Enable failed.", e);
                return false;
            }
        }

        public bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");
            if (presenceManager != null)
            {
                presenceManager.Disable();
            }
            return true;
        }

        public bool IsCommunicatorSignedOut
        {
            get { return isCommunicatorSignedOut; }
            set { isCommunicatorSignedOut = value; }
        }

        public IPresenceEventHandler PresenceEventHandler
        {
            get { return presenceManager; }
        }

        public LyncPresenceManager LyncPresenceManager
        {
            get { return presenceManager; }
        }

        /// <summary>
        /// True when the client can be reached through its API.
        /// </summary>
        public bool ClientIsRunning()
        {
            try
            {
                if (lyncClient == null)
                {
                    lyncClient = LyncClient.GetClient();
                }
                return lyncClient != null && lyncClient.State != ClientState.Invalid;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "ClientIsRunning: the client is not available. " + e.Message);
                lyncClient = null;
                return false;
            }
        }

        public bool ClientIsSignedIn()
        {
            return ClientIsRunning() && lyncClient.State == ClientState.SignedIn;
        }

        /// <summary>
        /// After a sign-out seen by the add-in: true once the client is signed in again.
        /// </summary>
        public bool IsClientSignBack()
        {
            return isCommunicatorSignedOut && ClientIsSignedIn();
        }

        /// <summary>
        /// Watches the client's state so that a sign-out reaches HandleClientSignedOut.
        /// </summary>
        public void SubscribeToLifeCycleEvents()
        {
            if (!subscribedToLifeCycleEvents && ClientIsRunning())
            {
                lyncClient.StateChanged += LyncClient_StateChanged;
                subscribedToLifeCycleEvents = true;
            }
        }

        private void LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            Logger.UpdateLogFile(LOGTAG + "Lync client state changed from " + e.OldState + " to " + e.NewState);
            if (e.NewState == ClientState.SignedOut || e.NewState == ClientState.Invalid)
            {
                HandleClientSignedOut();
            }
        }

        /// <summary>
        /// The add-in goes down with the client's sign-out and starts again, waiting for the next
        /// sign-in.
        /// </summary>
        public void HandleClientSignedOut()
        {
            if (isCommunicatorSignedOut)
            {
                return;
            }
            Logger.UpdateLogFile(LOGTAG + "Lync client signed out.");
            isCommunicatorSignedOut = true;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Controller.Instance.DisableApplicationAndRestart();
            }), DispatcherPriority.Send, null);
        }

        public void ReleaseCommunicatorInstance()
        {
            Logger.Debug(LOGTAG + "Release the Lync client.");
            if (lyncClient != null && subscribedToLifeCycleEvents)
            {
                lyncClient.StateChanged -= LyncClient_StateChanged;
            }
            subscribedToLifeCycleEvents = false;
            lyncClient = null;
        }

        /// <summary>
        /// Opens a Lync conversation window with the contact of this address.
        /// </summary>
        public void CreateConversationWindow(AddinURI sipUri, AsyncCallback callback)
        {
            try
            {
                LyncClient.GetAutomation().BeginStartConversation(AutomationModalities.InstantMessage,
                    new List<string> { sipUri.Uri }, null, callback, null);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Could not open a conversation window with " + sipUri.Debug, e);
            }
        }

        public string ObtainMyAvailability()
        {
            return presenceManager.GetCurrentPresenceState().AvailabilityString();
        }

        /// <summary>
        /// The signed-in user's number of this type; Tel.EMPTY when there is none.
        /// </summary>
        public Tel ObtainMyPhoneNumber(PhoneNumberType type)
        {
            IContact myContact = myBootstrapper.ContactManager.MyContact;
            Tel number = (myContact == null) ? null : myContact.GetPhoneNumberByType(type);
            return AddinURI.IsNullOrEmpty(number) ? Tel.EMPTY : number;
        }

        /// <summary>
        /// The Lync client's contact of this address, or null.
        /// </summary>
        public Contact ObtainNativeContact(AddinURI uri)
        {
            try
            {
                return LyncClient.GetClient().ContactManager.GetContactByUri(uri.Uri);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "ObtainNativeContact failed for " + (uri == null ? "null" : uri.Debug) + ". " + e.Message);
                return null;
            }
        }

        public int ClientWindowHWND
        {
            get { return processManager.GetLyncWindowHandle().ToInt32(); }
        }

        public double ClientWindowLeft
        {
            get { return ClientWindowRect().Left; }
        }

        public double ClientWindowTop
        {
            get { return ClientWindowRect().Top; }
        }

        public double ClientWindowWidth
        {
            get { NativeMethods.RECT rect = ClientWindowRect(); return rect.Right - rect.Left; }
        }

        /// <summary>
        /// The Lync main window's place on the screen in pixels; all zero when it is not found.
        /// </summary>
        private NativeMethods.RECT ClientWindowRect()
        {
            NativeMethods.RECT rect;
            IntPtr handle = processManager.GetLyncWindowHandle();
            if (handle == IntPtr.Zero || !NativeMethods.GetWindowRect(handle, out rect))
            {
                rect = new NativeMethods.RECT();
            }
            return rect;
        }
    }
}
