/*
 * Shows a small popup window for one or more contacts, places it beside the client window, and
 * closes it once the pointer leaves. Both constructors hand off to initilizeData, which stores the
 * managers, builds the content, hooks Loaded, copies Topmost from the options pane and shows the
 * window. For a single valid contact the card lists its phone numbers. For several contacts it
 * shows a conference button and their names. For no valid contact it shows one text line. On
 * Loaded the card is positioned and a two-second timer starts that closes it when ContactInfo is
 * neither hovered nor focused. Clicking a number starts a call of that number type through the
 * conversation manager.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;

using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Framework
{
	/// <summary>
    /// Interaction logic for ContactCard.xaml
	/// </summary>
	public partial class ContactCard : Window
	{
		/// <summary>
		/// Created only in ContactCard_Loaded, so it is null until the window has loaded;
		/// stopStayOpenTimerAndClose checks for that.
		/// </summary>
		private DispatcherTimer stayOpenTimer;

		private IClientManager myCommunicator;
		private IConversationManager myConversationManager;
		private ILanguageManager myLanguageManager;
		private IConfigurationDataManager myConfigurationDataManager;
        private IContactManager myContactManager;

        /// <summary>
        /// Counts the phone-number lines added by populatePhoneNumber, and setWindowPosByCursorPos
        /// uses it to estimate the card height; the name lines of the conference layout do not
        /// increment it.
        /// </summary>
        private int count;
        /// <summary>
        /// Offset from the client window's top-left in device pixels; the value (-3200, -3200) is
        /// what setWindowPos tests to choose cursor-based placement instead.
        /// </summary>
        private Win32Point initialPos;

        /// <summary>
        /// Sequential layout keeps X then Y as two 32-bit integers, the shape GetCursorPos fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point lpPoint);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool BringWindowToTop(IntPtr hWnd);

        /// <summary>
        /// Returns the cursor's screen position in device pixels; the bool result of GetCursorPos
        /// is ignored, so on failure the point stays (0, 0).
        /// </summary>
        public Win32Point CorrectGetPosition()
        {
            Win32Point w32Mouse = new Win32Point();
            GetCursorPos(ref w32Mouse);

            return w32Mouse;
        }

        /// <summary>
        /// The initial empty dictionary is replaced by the caller's dictionary in initilizeData.
        /// </summary>
        private ContactDictionary contacts = new ContactDictionary();

        public ContactCard(ContactDictionary contacts, IClientManager myCommunicator, IBootstrapper myBootstrapper)
        {
            InitializeComponent();
            // Sets the sentinel offset so setWindowPos places the card by the cursor.
            initialPos = new Win32Point();
            initialPos.X = -3200;
            initialPos.Y = -3200;
            // Runs after InitializeComponent because it adds children to ContactInfo, which comes
            // from the XAML.
            initilizeData(contacts, myCommunicator, myBootstrapper);
        }
        
        public ContactCard(ContactDictionary contacts, IClientManager myCommunicator, IBootstrapper myBootstrapper, Win32Point position)
        {
            InitializeComponent();
            initialPos = position;
            initilizeData(contacts, myCommunicator, myBootstrapper);
        }

        private void initilizeData(ContactDictionary contacts, IClientManager myCommunicator, IBootstrapper myBootstrapper)
        {
            this.contacts = contacts;
            this.myCommunicator = myCommunicator;
            this.myConversationManager = myBootstrapper.ConversationManager;
            this.myLanguageManager = myBootstrapper.LanguageManager;
            this.myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myContactManager = myBootstrapper.ContactManager;
            // Content is built before Show, so count is final when setWindowPos runs in the Loaded
            // handler.
            this.initializeContactCard();
            this.SnapsToDevicePixels = true;
            // Subscribed before Show so the handler is attached when Loaded is raised.
            this.Loaded += new RoutedEventHandler(ContactCard_Loaded);
            this.ShowInTaskbar = false;
            // Topmost is copied only when the options pane exists and is loaded; otherwise the
            // window keeps its default.
            CheckifNeedBeTopMost(myBootstrapper);
            // The constructor shows the window itself; callers get a visible card.
            this.Show();
        }

        private void CheckifNeedBeTopMost(IBootstrapper bootStrapper)
        {
			if( bootStrapper.UserOptionsPaneManager != null )
			{
				System.Windows.Window window = bootStrapper.UserOptionsPaneManager.GetUserOptionsPane();
				if( window != null && window.IsLoaded )
				{
					this.Topmost = window.Topmost;
				}
			}
        }

        private void initializeContactCard()
        {
            // An invalid or empty set gets a single non-clickable label and count stays 0, so no
            // number can be dialed from the card.
            if (this.ValidContacts == false || this.contacts.Count == 0)
            {
                TextBlock newPhoneNumber = new TextBlock();
                newPhoneNumber.Text = this.myLanguageManager.GetDisplayText("String_NoCall_CallButtonLabel");
                newPhoneNumber.Margin = new Thickness(5);
                newPhoneNumber.FontSize = 11;
                newPhoneNumber.FontFamily = new System.Windows.Media.FontFamily("arial");
                newPhoneNumber.VerticalAlignment = VerticalAlignment.Center;
                newPhoneNumber.TextAlignment = TextAlignment.Center;
                newPhoneNumber.HorizontalAlignment = HorizontalAlignment.Left;
                this.ContactInfo.Children.Add(newPhoneNumber);
                return;
            }

            if (this.contacts.Count == 1)
            {
                this.initializeContact();
            }
            else if (this.contacts.Count > 1)
            {
                this.initializeContacts();
            }            
        }

        /// <summary>
        /// A null dictionary is invalid. For exactly one contact, the card is invalid when that
        /// contact is null or is the user, and valid when it has a SIP URI. Otherwise it is invalid
        /// when the user's own contact classifies its Other number as Work. Any other count,
        /// including zero, passes here; initializeContactCard rejects zero separately.
        /// </summary>
        private bool ValidContacts
        {
            get
            {
                if (this.contacts == null)
                {
                    return false;
                }

                if (this.contacts.Count == 1)
                {
                    IContact contact = this.contacts.Values.First<IContact>();

                    if (contact == null)
                    {
                        return false;
                    }

                    if (contact.IsSelf == true)
                    {
                        return false;
                    }

                    if (contact.SipUri.IsSip == true)
                    {
                        return true;
                    }

                    if ((contact.OtherTelUri != null) && ("Work".Equals(this.myContactManager.MyContact.GetDeviceTypeByNumber(contact.OtherTelUri))))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        //Create the button control for the conference
        private void initializeContacts()
        {
            //init Button
            Button btnStart = new Button();

            //transparent background
            btnStart.Background = Brushes.Transparent;

            //create image
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();

            //create URI source
            BitmapImage bmpImage = new BitmapImage();
            bmpImage.BeginInit();
            // Relative pack-style URI to conf.png inside the assembly named by ProjectName.
            bmpImage.UriSource = new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/conf.png", UriKind.Relative);
            bmpImage.EndInit();

            //set image source
            img.Source = bmpImage;
            img.MaxWidth = 36;
            btnStart.Content = img;

            //Add Conference button
            this.ContactInfo.Children.Add(btnStart);

            //Tooltip
            ToolTip toolTip = new ToolTip();
            toolTip.Content = "Start Conference";
            btnStart.ToolTip = toolTip;

            //add new name label's
            foreach (AddinContact contact in contacts.Values)
            {
                populateContact(contact.Name);
            }
        }

        private void initializeContact()
        {
            // Only the first contact is shown, with numbers in the fixed order Work, Mobile, Home,
            // Other; empty numbers are skipped by populatePhoneNumber.
            IContact contact = this.contacts.Values.First<IContact>();

            this.populatePhoneNumber("Work", contact.WorkTelUri);
            this.populatePhoneNumber("Mobile", contact.MobileTelUri);
            this.populatePhoneNumber("Home", contact.HomeTelUri);
            this.populatePhoneNumber("Other", contact.OtherTelUri);
        }
        
        private void ContactCard_Loaded(object sender, RoutedEventArgs e)
        {
            // Positioning waits for Loaded because PresentationSource.FromVisual and
            // ActualWidth/ActualHeight need a shown, laid-out window.
            this.setWindowPos();
            WindowInteropHelper winPointer = new WindowInteropHelper(this);
            
            BringWindowToTop(winPointer.Handle);
            stayOpenTimer = new DispatcherTimer();
            stayOpenTimer.Tick += new EventHandler(stayOpenTimer_Tick);
            // Every two seconds the tick handler rechecks whether the card is still in use.
            stayOpenTimer.Interval = new TimeSpan(0, 0, 2);
            stayOpenTimer.Start();
        }

        private void setWindowPos()
        {
            if (initialPos.X == -3200 && initialPos.Y == -3200)
            {
                setWindowPosByCursorPos();
                return;
            }

            setWindowPosByinitialPos();
        }

        private void setWindowPosByCursorPos()
        {
            Win32Point p = CorrectGetPosition();

            // TransformToDevice maps WPF units to device pixels; dividing the device-pixel cursor
            // and client coordinates by M11 (horizontal) or M22 (vertical) converts them back to
            // WPF units.
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            int contactCardFootHeight = 33;
            int contactCardFootBufferHeight = 13;
            int contactCardHeightPerLine = contactCardFootBufferHeight;

            // Line height is estimated at 13 for up to two numbers and 17 for more. For example,
            // count 3 with the cursor at Y 600 and scale 1 gives Top = 600 - 17 * 4 = 532.
            if (count > 2)
            {
                contactCardHeightPerLine = 17;
            }

            Rect screen = SystemParameters.WorkArea;
            // If the cursor, less 13, plus 33 of foot room lies within the work-area height, the
            // card rises by its estimated height above the cursor; otherwise its top goes 33 above
            // the cursor.
            if (screen.Height >= (p.Y - contactCardFootBufferHeight + contactCardFootHeight) / m.M22)
            {
                this.Top = (p.Y - contactCardHeightPerLine * (count + 1)) / m.M22;
            }
            else
            {
                this.Top = (p.Y - contactCardFootHeight) / m.M22;
            }

            // The card goes to the right of the client window when it fits in the work-area width;
            // otherwise its right edge meets the client window's left edge.
            if (SystemParameters.WorkArea.Width >= (myCommunicator.ClientWindowLeft + myCommunicator.ClientWindowWidth) / m.M11 + this.ActualWidth)
            {
                this.Left = (myCommunicator.ClientWindowLeft + myCommunicator.ClientWindowWidth) / m.M11;
            }
            else
            {
                this.Left = myCommunicator.ClientWindowLeft / m.M11 - this.ActualWidth;
            }
        }

        private void setWindowPosByinitialPos()
        {
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            int contactCardFootHeight = 60;

            Rect screen = SystemParameters.WorkArea;

            // The card goes 60 below the offset point when its full height still fits in the work
            // area; otherwise it sits directly above the point.
            if (screen.Height >= (myCommunicator.ClientWindowTop + initialPos.Y + contactCardFootHeight) / m.M22 + this.ActualHeight)
            {
                this.Top = (myCommunicator.ClientWindowTop + initialPos.Y + contactCardFootHeight) / m.M22;
            }
            else
            {
                this.Top = (myCommunicator.ClientWindowTop + initialPos.Y) / m.M22 - this.ActualHeight;
            }

            // Horizontally the card starts at the offset point if it fits; otherwise its right
            // edge is aligned to that point.
            if (SystemParameters.WorkArea.Width >= (myCommunicator.ClientWindowLeft + initialPos.X) / m.M11 + this.ActualWidth)
            {
                this.Left = (myCommunicator.ClientWindowLeft + initialPos.X) / m.M11;
            }
            else
            {
                this.Left = (myCommunicator.ClientWindowLeft + initialPos.X) / m.M11 - this.ActualWidth;
            }
        }

        private void stayOpenTimer_Tick(Object sender, EventArgs e)
        {
            // Closes only when the content is neither hovered nor focused; otherwise the next tick
            // checks again.
            if ((this.ContactInfo.IsMouseOver == false) && (this.ContactInfo.IsFocused == false))
            {
                this.stayOpenTimer.Stop();
                this.Close();
            }
        }

        /// <summary>
        /// Lets other code dismiss the card early. Every exception except OutOfMemoryException is
        /// logged and swallowed, so callers never see a failed close.
        /// </summary>
        public void stopStayOpenTimerAndClose()
        {
            try
            {
                if ((this.stayOpenTimer != null) && (stayOpenTimer.IsEnabled == true))
                {
                    this.stayOpenTimer.Stop();
                }

                this.Close();
            }

            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("ContactCard.stopStayOpenTimerAndClose Exception " + e.StackTrace);
            }
        }

        private void populatePhoneNumber(string type, Tel number)
        {
            //number is empty or null , dont create the TextBlock
            if (AddinURI.IsNullOrEmpty(number))
            {
                return;
            }

            string dispText;

            // Each known type gets a localized prefix; an unknown type returns without adding a
            // line.
            if (type == "Work")
            {
                dispText = this.myLanguageManager.GetDisplayText("String_WorkTag");
            }
            else if (type == "Home")
            {
                dispText = this.myLanguageManager.GetDisplayText("String_HomeTag");
            }
            else if (type == "Mobile")
            {
                dispText = this.myLanguageManager.GetDisplayText("String_MobileTag");
            }
            else if (type == "Other")
            {
                dispText = this.myLanguageManager.GetDisplayText("String_OtherTag");
            }
            else
            {
                return;
            }

            TextBlock newPhoneNumber = new TextBlock();
            newPhoneNumber.Text = dispText + number.DiallableNumber;
            // The TextBlock name carries the number type so number_MouseLeftButtonDown can tell
            // the conversation manager which number to call.
            newPhoneNumber.Name = type;
            newPhoneNumber.Margin = new Thickness(5);
            newPhoneNumber.FontSize = 11;
            newPhoneNumber.FontFamily = new System.Windows.Media.FontFamily("arial");
            newPhoneNumber.VerticalAlignment = VerticalAlignment.Center;
            newPhoneNumber.TextAlignment = TextAlignment.Center;
            newPhoneNumber.HorizontalAlignment = HorizontalAlignment.Left;
            newPhoneNumber.MouseLeftButtonDown += new MouseButtonEventHandler(number_MouseLeftButtonDown);
            this.ContactInfo.Children.Add(newPhoneNumber);
            count++;
        }

        private void populateContact(String conName)
        {
            TextBlock newContact = new TextBlock();
            newContact.Text = conName;
            newContact.Margin = new Thickness(5);
            newContact.FontSize = 11;
            newContact.FontFamily = new System.Windows.Media.FontFamily("arial");
            newContact.VerticalAlignment = VerticalAlignment.Center;
            newContact.TextAlignment = TextAlignment.Center;
            this.ContactInfo.Children.Add(newContact);
        }

        private void number_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // The card is hidden before the call request so it disappears while
            // MakeCallFromContactCard runs, and it is closed afterwards.
            this.Hide();
            // The cast holds because this handler is attached only to the phone-number TextBlocks.
            string type = ((TextBlock)e.Source).Name;
            this.myConversationManager.MakeCallFromContactCard(contacts, type);
            this.Close();
        }
	}

}
