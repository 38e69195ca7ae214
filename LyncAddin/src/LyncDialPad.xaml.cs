/*
 * Code-behind for a dial pad window. The constructor picks the image store by theme and gives
 * every key its resting image. Mouse handlers then move each key image between resting, rollover
 * and pressed states, and forward key releases and text box key events to a DialPadManager.
 * MyDialPadMgr must be assigned before any key, close or text box event fires, since those
 * handlers use it without a null check. Buttons are told apart by their Name string, so names that
 * match no case label fall to default and do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Framework;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncAddin
{
    /// <summary>
    /// Interaction logic for LyncDialPad.xaml
    /// </summary>
    public partial class LyncDialPad : Window
    {
        /// <summary>
        /// Stays null until MyDialPadMgr is set; every forwarding handler dereferences it.
        /// </summary>
        private DialPadManager myDialPadMgr = null;
        private IConfigurationDataManager myConfigurationDataManager = null;
        /// <summary>
        /// Held through the interface after the theme-dependent cast, so the handlers below do not
        /// depend on which concrete store was chosen.
        /// </summary>
        private IImageStore myImageStore = null;

        /// <summary>
        /// The constructor expects a bootstrapper whose ConfigurationDataManager and ImageStore are
        /// set. The image store must be a LyncAltImageStore when IsGaldeviaDefaultThemeEnabled is
        /// true and a LyncImageStore otherwise, or the casts below throw InvalidCastException.
        /// </summary>
        public LyncDialPad(IBootstrapper bootstrapper)
        {
            this.InitializeComponent();
            // Limits the entry box to a single line of digits.
            this.DialPadTextBox.MaxLines = 1;

            this.myConfigurationDataManager = bootstrapper.ConfigurationDataManager;
            // Both branches store the same bootstrapper object; the cast only checks that its
            // concrete type matches the active theme.
            if (this.myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                this.myImageStore = (LyncAltImageStore) bootstrapper.ImageStore;
            }
            else
            {
                this.myImageStore = (LyncImageStore) bootstrapper.ImageStore;
            }

            // Resting images are set here so every key is drawn before any mouse event arrives; B0
            // is the zero key's image element.
            this.Button1.Source = this.myImageStore.DialPadKey1Image;
            this.Button2.Source = this.myImageStore.DialPadKey2Image;
            this.Button3.Source = this.myImageStore.DialPadKey3Image;
            this.Button4.Source = this.myImageStore.DialPadKey4Image;
            this.Button5.Source = this.myImageStore.DialPadKey5Image;
            this.Button6.Source = this.myImageStore.DialPadKey6Image;
            this.Button7.Source = this.myImageStore.DialPadKey7Image;
            this.Button8.Source = this.myImageStore.DialPadKey8Image;
            this.Button9.Source = this.myImageStore.DialPadKey9Image;
            this.B0.Source = this.myImageStore.DialPadKey0Image;
            this.ButtonStar.Source = this.myImageStore.DialPadKeyStarImage;
            this.ButtonSharp.Source = this.myImageStore.DialPadKeySharpImage;
            // The close key gets only a resting image; none of the mouse handlers below change it.
            this.ButtonCloseDialPad.Source = this.myImageStore.DialPadKeyCloseImage;
        }

        /// <summary>
        /// Set by the owner after construction; the window itself never creates a manager.
        /// </summary>
        public DialPadManager MyDialPadMgr
        {
            get
            {
                return this.myDialPadMgr;
            }
            set
            {
                this.myDialPadMgr = value;
            }
        }

        /// <summary>
        /// Closing is delegated to the manager, which owns the window's lifetime.
        /// </summary>
        private void CloseDialPad(object sender, RoutedEventArgs e)
        {
            this.myDialPadMgr.CloseDialPad();
        }

#region DTMF Key Handling

        /// <summary>
        /// Raw key events are passed through unchanged; the manager decides what to do with typed
        /// input.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            this.myDialPadMgr.TextBox_KeyDown(e);
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.myDialPadMgr.TextBox_KeyUp(e);
        }

        /// <summary>
        /// Restores the resting image when the pointer leaves, so a key never stays drawn in
        /// rollover or pressed state.
        /// </summary>
        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;

            // Button names differ from the image element names: "KeyButton1" maps to Button1, and
            // "KeyButtonZero" maps to B0.
            switch (button.Name)
            {
                case ("KeyButton1"):
                    this.Button1.Source = this.myImageStore.DialPadKey1Image;
                    break;
                case ("KeyButton2"):
                    this.Button2.Source = this.myImageStore.DialPadKey2Image;
                    break;
                case ("KeyButton3"):
                    this.Button3.Source = this.myImageStore.DialPadKey3Image;
                    break;
                case ("KeyButton4"):
                    this.Button4.Source = this.myImageStore.DialPadKey4Image;
                    break;
                case ("KeyButton5"):
                    this.Button5.Source = this.myImageStore.DialPadKey5Image;
                    break;
                case ("KeyButton6"):
                    this.Button6.Source = this.myImageStore.DialPadKey6Image;
                    break;
                case ("KeyButton7"):
                    this.Button7.Source = this.myImageStore.DialPadKey7Image;
                    break;
                case ("KeyButton8"):
                    this.Button8.Source = this.myImageStore.DialPadKey8Image;
                    break;
                case ("KeyButton9"):
                    this.Button9.Source = this.myImageStore.DialPadKey9Image;
                    break;
                case ("KeyButtonZero"):
                    this.B0.Source = this.myImageStore.DialPadKey0Image;
                    break;
                case ("KeyButtonStar"):
                    this.ButtonStar.Source = this.myImageStore.DialPadKeyStarImage;
                    break;
                case ("KeyButtonSharp"):
                    this.ButtonSharp.Source = this.myImageStore.DialPadKeySharpImage;
                    break;
                // Buttons with other names, such as the close button, are ignored.
                default:
                    break; 
            }
        }

        /// <summary>
        /// On release the pointer is still over the key, so it returns to the rollover image, not
        /// the resting one, and only then is the key reported to the manager.
        /// </summary>
        private void button_IsReleased(object sender, MouseButtonEventArgs e)
        {
            Button button = (Button)sender;

            switch(button.Name)
            {
                case ("KeyButton1"):
                    this.Button1.Source = this.myImageStore.DialPadKey1RolloverImage;
                    // The first argument is the value sent and the second the text shown; for
                    // digits and star they are the same character.
                    this.myDialPadMgr.ClickDialPadKey("1", "1");

                    break;
                case ("KeyButton2"):
                    this.Button2.Source = this.myImageStore.DialPadKey2RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("2", "2");

                    break;
                case ("KeyButton3"):
                    this.Button3.Source = this.myImageStore.DialPadKey3RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("3", "3");

                    break;
                case ("KeyButton4"):
                    this.Button4.Source = this.myImageStore.DialPadKey4RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("4", "4");

                    break;
                case ("KeyButton5"):
                    this.Button5.Source = this.myImageStore.DialPadKey5RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("5", "5");

                    break;
                case ("KeyButton6"):
                    this.Button6.Source = this.myImageStore.DialPadKey6RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("6", "6");

                    break;
                case ("KeyButton7"):
                    this.Button7.Source = this.myImageStore.DialPadKey7RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("7", "7");

                    break;
                case ("KeyButton8"):
                    this.Button8.Source = this.myImageStore.DialPadKey8RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("8", "8");

                    break;
                case ("KeyButton9"):
                    this.Button9.Source = this.myImageStore.DialPadKey9RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("9", "9");

                    break;
                case ("KeyButtonZero"):
                    this.B0.Source = this.myImageStore.DialPadKey0RolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("0", "0");

                    break;
                case ("KeyButtonStar"):
                    this.ButtonStar.Source = this.myImageStore.DialPadKeyStarRolloverImage;
                    this.myDialPadMgr.ClickDialPadKey("*", "*");

                    break;
                case ("KeyButtonSharp"):
                    this.ButtonSharp.Source = this.myImageStore.DialPadKeySharpRolloverImage;
                    // Only the sharp key differs: it sends the percent-encoded "%23" while
                    // displaying the literal "#".
                    this.myDialPadMgr.ClickDialPadKey("%23", "#");

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pressing only swaps to the pressed image; no key is reported until the button is
        /// released.
        /// </summary>
        private void button_IsPressed(object sender, MouseButtonEventArgs e)
        {
            Button button = (Button)sender;

            switch (button.Name)
            {
                case ("KeyButton1"):
                    this.Button1.Source = this.myImageStore.DialPadKey1PressImage;
                    break;
                case ("KeyButton2"):
                    this.Button2.Source = this.myImageStore.DialPadKey2PressImage;
                    break;
                case ("KeyButton3"):
                    this.Button3.Source = this.myImageStore.DialPadKey3PressImage;
                    break;
                case ("KeyButton4"):
                    this.Button4.Source = this.myImageStore.DialPadKey4PressImage;
                    break;
                case ("KeyButton5"):
                    this.Button5.Source = this.myImageStore.DialPadKey5PressImage;
                    break;
                case ("KeyButton6"):
                    this.Button6.Source = this.myImageStore.DialPadKey6PressImage;
                    break;
                case ("KeyButton7"):
                    this.Button7.Source = this.myImageStore.DialPadKey7PressImage;
                    break;
                case ("KeyButton8"):
                    this.Button8.Source = this.myImageStore.DialPadKey8PressImage;
                    break;
                case ("KeyButton9"):
                    this.Button9.Source = this.myImageStore.DialPadKey9PressImage;
                    break;
                case ("KeyButtonZero"):
                    this.B0.Source = this.myImageStore.DialPadKey0PressImage;
                    break;
                case ("KeyButtonStar"):
                    this.ButtonStar.Source = this.myImageStore.DialPadKeyStarPressImage;
                    break;
                case ("KeyButtonSharp"):
                    this.ButtonSharp.Source = this.myImageStore.DialPadKeySharpPressImage;
                    break;
                // Unnamed or unknown buttons keep whatever image they had.
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the rollover image while the pointer is over a key, the state that release also
        /// returns to.
        /// </summary>
        private void button_IsMouseOver(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;

            switch (button.Name)
            {
                case ("KeyButton1"):
                    this.Button1.Source = this.myImageStore.DialPadKey1RolloverImage;
                    break;
                case ("KeyButton2"):
                    this.Button2.Source = this.myImageStore.DialPadKey2RolloverImage;
                    break;
                case ("KeyButton3"):
                    this.Button3.Source = this.myImageStore.DialPadKey3RolloverImage;
                    break;
                case ("KeyButton4"):
                    this.Button4.Source = this.myImageStore.DialPadKey4RolloverImage;
                    break;
                case ("KeyButton5"):
                    this.Button5.Source = this.myImageStore.DialPadKey5RolloverImage;
                    break;
                case ("KeyButton6"):
                    this.Button6.Source = this.myImageStore.DialPadKey6RolloverImage;
                    break;
                case ("KeyButton7"):
                    this.Button7.Source = this.myImageStore.DialPadKey7RolloverImage;
                    break;
                case ("KeyButton8"):
                    this.Button8.Source = this.myImageStore.DialPadKey8RolloverImage;
                    break;
                case ("KeyButton9"):
                    this.Button9.Source = this.myImageStore.DialPadKey9RolloverImage;
                    break;
                case ("KeyButtonZero"):
                    this.B0.Source = this.myImageStore.DialPadKey0RolloverImage;
                    break;
                case ("KeyButtonStar"):
                    this.ButtonStar.Source = this.myImageStore.DialPadKeyStarRolloverImage;
                    break;
                // Like the other keys, the sharp key reuses the same rollover image that release
                // sets.
                case ("KeyButtonSharp"):
                    this.ButtonSharp.Source = this.myImageStore.DialPadKeySharpRolloverImage;
                    break;
                default:
                    break;
            }
        }
#endregion
    }
}
