using System;
using System.Windows;
using System.Windows.Input;

namespace Framework
{
    /// <summary>
    /// The dial pad of one conversation: key presses on the pad, or typed into its text box, go
    /// out as DTMF tones for the conversation's session through the preferred provider. The
    /// window itself belongs to the client side, which creates it in CreateDialPadWindow and hands
    /// its keys back to this manager.
    /// </summary>
    public abstract class DialPadManager
    {
        private const string LOGTAG = "DialPadManager: ";

        private Window dialPadWindow;
        /// <summary>
        /// Set when a hold hides an open pad, so that the retrieve shows it again.
        /// </summary>
        private bool hiddenByHold;
        private bool positionKnown;
        private double dialPadTop;
        private double dialPadLeft;

        protected IBootstrapper MyBootstrapper { get; set; }

        public IConversation MyConversation { get; set; }

        /// <summary>
        /// The window CreateDialPadWindow gave, while it is open; null otherwise.
        /// </summary>
        protected Window DialPadWindow
        {
            get { return dialPadWindow; }
        }

        protected DialPadManager(IConversation conversation, IBootstrapper bootstrapper)
        {
            MyConversation = conversation;
            MyBootstrapper = bootstrapper;
        }

        /// <summary>
        /// Creates the dial pad window of this conversation; its key handlers call back into this
        /// manager.
        /// </summary>
        protected abstract Window CreateDialPadWindow();

        /// <summary>
        /// Shows a key that was sent in the text box of DialPadWindow.
        /// </summary>
        protected abstract void ShowDialedKey(string displayKey);

        /// <summary>
        /// Creates the pad on first use and shows it at the place MoveDialPad gave last.
        /// </summary>
        public void PresentDialPad()
        {
            Logger.Debug(LOGTAG + "PresentDialPad");
            if (dialPadWindow == null)
            {
                dialPadWindow = CreateDialPadWindow();
                dialPadWindow.Closed += new EventHandler(DialPadWindow_Closed);
            }
            hiddenByHold = false;
            if (positionKnown)
            {
                dialPadWindow.Top = dialPadTop;
                dialPadWindow.Left = dialPadLeft;
            }
            dialPadWindow.Show();
            dialPadWindow.Activate();
        }

        public bool IsDialPadAvailableAndVisible()
        {
            return dialPadWindow != null && dialPadWindow.IsVisible;
        }

        /// <summary>
        /// Keeps the pad under the call control bar: top and left are the bar's, height the
        /// distance from the bar's top to where the pad starts.
        /// </summary>
        public void MoveDialPad(double top, double left, double height)
        {
            dialPadTop = top + height;
            dialPadLeft = left;
            positionKnown = true;
            if (dialPadWindow != null)
            {
                dialPadWindow.Top = dialPadTop;
                dialPadWindow.Left = dialPadLeft;
            }
        }

        public void CloseDialPad()
        {
            Logger.Debug(LOGTAG + "CloseDialPad");
            hiddenByHold = false;
            if (dialPadWindow != null)
            {
                dialPadWindow.Close();
            }
        }

        /// <summary>
        /// No tone can go out on a held call, so an open pad is hidden until the call is retrieved.
        /// </summary>
        public void HandleHeldState()
        {
            if (IsDialPadAvailableAndVisible())
            {
                dialPadWindow.Hide();
                hiddenByHold = true;
            }
        }

        public void HandleRetrievedState()
        {
            if (hiddenByHold && dialPadWindow != null)
            {
                hiddenByHold = false;
                dialPadWindow.Show();
            }
        }

        /// <summary>
        /// dtmfKey is the form the provider sends ('#' as "%23"), displayKey the one shown.
        /// </summary>
        public void ClickDialPadKey(string dtmfKey, string displayKey)
        {
            SendDtmf(dtmfKey);
            ShowDialedKey(displayKey);
        }

        /// <summary>
        /// Only the keys of a dial pad reach the text box; the others are swallowed here.
        /// </summary>
        public void TextBox_KeyDown(KeyEventArgs e)
        {
            if (KeyToDtmf(e.Key) == null && e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A typed key goes out as a tone when it is released; the text box shows it itself.
        /// </summary>
        public void TextBox_KeyUp(KeyEventArgs e)
        {
            string dtmfKey = KeyToDtmf(e.Key);
            if (dtmfKey != null)
            {
                SendDtmf(dtmfKey);
            }
        }

        /// <summary>
        /// The provider reports a failed send itself.
        /// </summary>
        private void SendDtmf(string dtmfKey)
        {
            Logger.Debug(LOGTAG + "SendDtmf " + dtmfKey);
            MyBootstrapper.PreferredDeviceManager.GetPreferredProvider().SendDialpadRequest(MyConversation.SessionID, dtmfKey);
        }

        /// <summary>
        /// The digits, '*' and '#' of the main keys (with Shift for '*' and '#') and of the number
        /// pad; null for any other key.
        /// </summary>
        private static string KeyToDtmf(Key key)
        {
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            if (key == Key.Multiply || (shift && key == Key.D8))
            {
                return "*";
            }
            if (shift && key == Key.D3)
            {
                return "%23";
            }
            if (!shift && key >= Key.D0 && key <= Key.D9)
            {
                return ((int)(key - Key.D0)).ToString();
            }
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                return ((int)(key - Key.NumPad0)).ToString();
            }
            return null;
        }

        private void DialPadWindow_Closed(object sender, EventArgs e)
        {
            dialPadWindow = null;
        }
    }
}
