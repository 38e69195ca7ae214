using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The incoming-call toast of a Lync conversation: Framework's IncomingToast (answer, ignore,
    /// redirect, ringer) with the images of the add-in's image store. WPF loads a window's XAML
    /// only for a class of the assembly that holds it, so the toast window is Framework's own and
    /// this passes the call control bar's placing and showing on to it.
    /// </summary>
    public class LyncIncomingToast
    {
        private const string LOGTAG = "LyncIncomingToast: ";

        private IncomingToast toast;
        private IImageStore myImageStore;
        private PreferredDeviceManager myPreferredDeviceManager;

        public LyncIncomingToast(string tel, IConversation con, IConversationManager conversationMgr,
            IClientManager communicatorMgr, IConfigurationDataManager configDataMgr, PreferredDeviceManager prefDevMgr,
            ILanguageManager langMgr, IImageStore imageStore)
        {
            myImageStore = imageStore;
            myPreferredDeviceManager = prefDevMgr;
            toast = new IncomingToast(tel, con, conversationMgr, communicatorMgr, configDataMgr, prefDevMgr, langMgr);
            // Runs after the toast's own handler, which puts the mode icon on the answer button.
            toast.SourceInitialized += new EventHandler(Toast_SourceInitialized);

            // The Galdevia default theme has its own toast background and decline image.
            LyncAltImageStore altImageStore = imageStore as LyncAltImageStore;
            if (altImageStore != null)
            {
                toast.Background = new ImageBrush(altImageStore.ToastBkgImage);
                Button closeButton = toast.FindName("CloseButton") as Button;
                if (closeButton != null)
                {
                    closeButton.Content = new Image { Source = altImageStore.ToastDeclineImage };
                }
            }
        }

        public WindowStartupLocation WindowStartupLocation
        {
            get { return toast.WindowStartupLocation; }
            set { toast.WindowStartupLocation = value; }
        }

        /// <summary>
        /// The toast sizes itself to its content, so before it is shown its size is the content's.
        /// </summary>
        public double Width
        {
            get { return double.IsNaN(toast.Width) ? ContentSize.Width : toast.Width; }
        }

        public double Height
        {
            get { return double.IsNaN(toast.Height) ? ContentSize.Height : toast.Height; }
        }

        public double Left
        {
            get { return toast.Left; }
            set { toast.Left = value; }
        }

        public double Top
        {
            get { return toast.Top; }
            set { toast.Top = value; }
        }

        public bool Topmost
        {
            get { return toast.Topmost; }
            set { toast.Topmost = value; }
        }

        public void Show()
        {
            toast.Show();
        }

        public void Hide()
        {
            toast.Hide();
        }

        public void Close()
        {
            toast.Close();
        }

        public void UpdateCallingName(string callingName)
        {
            toast.UpdateCallingName(callingName);
        }

        private Size ContentSize
        {
            get
            {
                FrameworkElement content = toast.Content as FrameworkElement;
                return (content == null) ? new Size(0, 0) : new Size(content.Width, content.Height);
            }
        }

        /// <summary>
        /// The mode icon of the answer button from the image store, telecommuter included.
        /// </summary>
        private void Toast_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                Button answer = toast.FindName("Answer") as Button;
                Image modeIcon = (answer == null) ? null : answer.Template.FindName("modeIcon", answer) as Image;
                if (modeIcon == null)
                {
                    return;
                }
                string deviceType = myPreferredDeviceManager.GetDeviceTypeByActiveProvider();
                if (deviceType.Equals("phone"))
                {
                    modeIcon.Source = myImageStore.DeskPhoneImage;
                }
                else if (deviceType.Equals("telecommuter"))
                {
                    modeIcon.Source = myImageStore.UseTelecommuterImage;
                }
                else
                {
                    modeIcon.Source = myImageStore.UseComputerImage;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception xc)
            {
                Logger.Debug(LOGTAG + "Toast_SourceInitialized Exception: ", xc);
            }
        }
    }
}
