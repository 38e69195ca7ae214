using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
namespace Framework
{
	public partial class IncomingToast : Window
	{
		private IConversation myConversation;
		private IClientManager myCommunicator;
		private IConfigurationDataManager myConfigurationDataManager;
		private IConversationManager myConversationManager;
		private PreferredDeviceManager myPreferredDeviceManager;
		private ILanguageManager myLanguageManager;
		private MediaElement myRinger;
		private DispatcherTimer myRingerTimer;
		private string tagIC;

		public IncomingToast(string tel, IConversation con, IConversationManager conversationMgr,
			IClientManager communicatorMgr, IConfigurationDataManager configDataMgr, PreferredDeviceManager prefDevMgr,
			ILanguageManager langMgr)
		{
			// Errors other than out-of-memory are only logged, so a partly built toast can still
			// be shown.
			try
			{
				Logger.UpdateLogFile("IncomingToast start initializing for conversation with sessionID: " + con.SessionID);
				InitializeComponent();
				myConversation = con;
				myConversationManager = conversationMgr;
				myConfigurationDataManager = configDataMgr;
				myPreferredDeviceManager = prefDevMgr;
				myCommunicator = communicatorMgr;
				myLanguageManager = langMgr;
				RedirectButton.Content = myLanguageManager.GetDisplayText("String_RedirectLabel");
				answerButtonContentFill(tel);
				// On telecommuter the answer button is shown but disabled, because the call is
				// answered on the device.
				if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("telecommuter")))
				{
					Answer.Visibility = Visibility.Visible;
					Answer.IsEnabled = false;
					IncomingCallTag = myLanguageManager.GetDisplayText("String_AnswerOnDevice");
				}
				else
				{
					IncomingCallTag = myLanguageManager.GetDisplayText("String_IncomingCallLabel"); ;
				}
				// BuildRedirectMenu is called only when redirect is allowed; otherwise the popup
				// grid stays empty.
				if (disableRedirect())
				{
					// hid redirect button when lacking redirect capabilities.
					RedirectButton.Visibility = Visibility.Hidden;
				}
				else
				{
					BuildRedirectMenu();
				}
				SourceInitialized += new EventHandler(IncomingToast_SourceInitialized);
				InitializeRinger();
			}
			catch (OutOfMemoryException)
			{
				throw;
			}
			catch (Exception xc)
			{
				Logger.Debug("IncomingToast Initialize Exception: ", xc);
			}
		}

		public string IncomingCallTag
		{
			get
			{
				return tagIC;
			}
			set
			{
				tagIC = value;
			}
		}

		/// <summary>
		/// Event handler for a timer tick. Play the ringer.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event parameters</param>
		private void myRingerTimer_Elapsed(object sender, EventArgs e)
		{
			// A hidden toast, such as one hidden after answering, never restarts the ringer.
			if (this.Visibility == Visibility.Visible && myRinger != null)
			{
				try
				{
					// With no clock attached, stopping first rewinds the sound so Play restarts it
					// even if the last ring is still playing.
					if (myRinger.Clock == null)
					{
						// make sure if timer back to this play function,
						// before the ringback sound ends. the player can stop first.
						myRinger.Stop();
					}
					myRinger.Play();
				}
				catch (OutOfMemoryException)
				{
					throw;
				}
				catch (Exception xc)
				{
					Logger.Debug("IncomingToast.myRingerTimer_Elapsed Exception : ", xc);
				}
			}
		}

		/// <summary>
		/// Stop the ringer and its timer when the toast is closed
		/// </summary>
		private void IncomingToast_Closed(object sender, EventArgs e)
		{
			try
			{
				if (myRinger != null)
				{
					// need to double to stop avoid timer or ring back play.
					if (myRingerTimer.IsEnabled)
					{
						myRingerTimer.Stop();
					}
					if (myRinger.Clock == null)
					{
						myRinger.Stop();
					}
				}

				Logger.Debug("IncomingToast.IncomingToast_Closed toast closed");
			}
			catch (OutOfMemoryException)
			{
				throw;
			}
			catch (Exception xc)
			{
				Logger.Debug("IncomingToast.IncomingToast_Closed Exception: ", xc);
			}
		}

		/// <summary>
		/// Initialize the ringer if the preferred device type is Computer (from configuration validation setup)
		/// </summary>
		private void InitializeRinger()
		{
			try
			{
				Logger.Debug("IncomingToast.InitializeRinger start initialize the Ringer");

				// The ringer is built only in computer mode; in phone mode the desk phone rings,
				// and myRinger stays null.
				if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider() != "computer")
				{
					return;
				}
				string ringerFilePath = myConfigurationDataManager.WaveFileDirectory + "ringback.wav";
				// A missing wave file means silent toasts rather than an error.
				if (!File.Exists(ringerFilePath))
				{
					return;
				}

				//Initializing the wav file
				myRinger = new MediaElement();
				myRinger.LoadedBehavior = MediaState.Manual;
				myRinger.UnloadedBehavior = MediaState.Manual;
				myRinger.Source = new Uri("file:///" + ringerFilePath);
				myRinger.Play();

				myRingerTimer = new DispatcherTimer();
				// The ring repeats every 5000 ms, 5 seconds, after the first Play right here.
				myRingerTimer.Interval = new TimeSpan(0, 0, 0, 0, 5000);
				myRingerTimer.Tick += new EventHandler(myRingerTimer_Elapsed);
				myRingerTimer.Start();

				// The Closed handler is attached only when a ringer exists, so
				// IncomingToast_Closed never sees a null timer.
				Closed += new EventHandler(IncomingToast_Closed);
			}
			catch (OutOfMemoryException)
			{
				throw;
			}
			catch (Exception xc)
			{
				Logger.Debug("IncomingToast.InitializeRinger Exception : ", xc);
			}
		}

		/// <summary>
		/// SourceInitialized is the earliest time to get many kinds of items because the actual toast window
		/// has been initialized at this event.
		/// </summary>
		private void IncomingToast_SourceInitialized(object sender, EventArgs e)
		{
			BuildSwitchModeIcon();

			// Runs here because RedirectButton.ActualWidth has a value only once the window is
			// built; e.g. 260 - 60 - 5 = 195 for a 60-pixel button.
			Answer.Width = AnswerClose.Width - RedirectButton.ActualWidth - 5;
			SeperatorLine.X1 = Answer.Width;
			SeperatorLine.X2 = Answer.Width;

			Logger.Debug("IncomingToast.SourceInitialized finished");
		}

		/// <summary>
		/// Build the redirect menu with available menu items
		/// </summary>
		private void BuildRedirectMenu()
		{
			int menuCount = 0;

			MenuItem voiceMailNumber = BuildVoiceMailMenuItem();
			if (voiceMailNumber != null)
			{
				// The post-increment gives each added item the next free row, so missing numbers
				// leave no empty rows.
				PopulateGrid(voiceMailNumber, menuCount++);
			}

			MenuItem mobileNumber = BuildRedirectMenuItem(
				PhoneNumberType.GetType("Mobile"), myLanguageManager.GetDisplayText("String_MobileTag"));
			if (mobileNumber != null)
			{
				PopulateGrid(mobileNumber, menuCount++);
			}

			MenuItem homeNumber = BuildRedirectMenuItem(
				PhoneNumberType.GetType("Home"), myLanguageManager.GetDisplayText("String_HomeTag"));
			if (homeNumber != null)
			{
				PopulateGrid(homeNumber, menuCount++);
			}

			MenuItem otherNumber = BuildRedirectMenuItem(
				PhoneNumberType.GetType("Other"), myLanguageManager.GetDisplayText("String_OtherTag"));
			if (otherNumber != null)
			{
				PopulateGrid(otherNumber, menuCount++);
			}
		}

		/// <summary>
		/// Populate menu in a grid
		/// </summary>
		/// <param name="redirectNumber">menu item</param>
		/// <param name="menuCount">menu count</param>
		private void PopulateGrid(MenuItem redirectNumber, int menuCount)
		{
			// Adding a new row definition
			RowDefinition gridRow = new RowDefinition();
			popupGrid.RowDefinitions.Add(gridRow);
			// Setting the row number and column number
			Grid.SetRow(redirectNumber, menuCount);
			Grid.SetColumn(redirectNumber, 0);
			popupGrid.Children.Add(redirectNumber);
		}

		/// <summary>
		/// Build voice mail menu item
		/// </summary>
		/// <returns>menu item</returns>
		private MenuItem BuildVoiceMailMenuItem()
		{
			string voiceMailNumber = myConfigurationDataManager.GetVoiceMailDN().DiallableNumber;
			if (string.IsNullOrEmpty(voiceMailNumber))
			{
				return null;
			}

			MenuItem redirectNumber = new MenuItem();
			redirectNumber.Header = myLanguageManager.GetDisplayText("String_VoiceMailLabel") + ":" + voiceMailNumber;
			redirectNumber.Tag = voiceMailNumber;
			redirectNumber.FontSize = 11;
			redirectNumber.FontStyle = GUIConstants.FontStyle;
			redirectNumber.FontFamily = GUIConstants.FontFamily;
			redirectNumber.Click += new RoutedEventHandler(phone1_Click);
			redirectNumber.Height = 20;
			redirectNumber.MinWidth = 160;
			redirectNumber.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			redirectNumber.HorizontalAlignment = HorizontalAlignment.Stretch;

			return redirectNumber;
		}

		/// <summary>
		/// Build menu item for redirect
		/// </summary>
		/// <param name="type">phone number type</param>
		/// <param name="label">menu item's label</param>
		/// <returns>menu item</returns>
		private MenuItem BuildRedirectMenuItem(PhoneNumberType type, string label)
		{
			string redirectNumber = null;
			try
			{
				redirectNumber = myCommunicator.ObtainMyPhoneNumber(type).DiallableNumber;
			}
			catch (OutOfMemoryException)
			{
				throw;
			}
			catch (Exception)
			{
				return null;
			}

			if (redirectNumber == null || redirectNumber.Length == 0)
			{
				return null;
			}

			MenuItem menuItem = new MenuItem();
			menuItem.Header = label + redirectNumber;
			menuItem.Tag = redirectNumber;
			menuItem.FontSize = 11;
			menuItem.FontStyle = GUIConstants.FontStyle;
			menuItem.FontFamily = GUIConstants.FontFamily;
			menuItem.Click += new RoutedEventHandler(phone1_Click);
			menuItem.Height = 20;
			menuItem.MinWidth = 160;
			menuItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			menuItem.HorizontalAlignment = HorizontalAlignment.Stretch;

			return menuItem;
		}

		/// <summary>
		/// create a mode conversion icon, show together with the answer button to allow user to swith call mode
		/// </summary>
		private void BuildSwitchModeIcon()
		{
			try
			{
				Image modeIcon = (Image)(Answer.Template).FindName("modeIcon", Answer);
				System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
				image.BeginInit();
				if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("phone"))
				{
					image.UriSource = new Uri("/" + myConfigurationDataManager.ProjectName +
											  ";component/icons/deskphone.png", UriKind.Relative);
				}
				else
				{
					image.UriSource = new Uri("/" + myConfigurationDataManager.ProjectName +
											  ";component/icons/useComputer.png", UriKind.Relative);
				}
				image.EndInit();
				modeIcon.Source = image;
				modeIcon.MaxHeight = 40;
			}
			catch (OutOfMemoryException)
			{
				throw;
			}
			catch (Exception xc)
			{
				Logger.UpdateLogFile("problem adding swith mode icon: " + xc.Message);
			}
		}

		/// <summary>
		/// Call when phone number has been chosen
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event</param>
		private void phone1_Click(object sender, RoutedEventArgs e)
		{
			redirectPopup.IsOpen = false;
            // The menu item's tag holds the dialable number, which is parsed as the target.
            Tel telephonyURI = new TelURI(((MenuItem)e.Source).Tag.ToString()); 
            myConversationManager.RedirectCall(myConversation, telephonyURI);
			Topmost = false;
			Close();
		}

		/// <summary>
		/// Call when answer button pressed
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event</param>
		private void Answer_Click(object sender, RoutedEventArgs e)
		{
			if (myConversationManager.CanAcceptNewCall())
			{
				// Hidden first, so the ringer timer stops replaying sound while the answer is in
				// progress.
				Hide();
				Topmost = false;
				myConversationManager.AnswerCall(myConversation);
				Close();
			}
			else
			{
				Logger.Debug("Could not answer incoming call because an existing call's state does not permit it");
			}
		}

		/// <summary>
		/// Call when button pressed
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event</param>
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			// For REST providers ignoring only closes the toast; other providers send the ignore
			// request and leave the toast open.
			if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("rest"))
				|| myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(
					ProviderType.GetProviderType("iporest")))
			{
				Topmost = false;
				Close();
				return;
			}
			myConversationManager.IngoreCall(myConversation, 0);
		}

		/// <summary>
		/// fill in answer button content, substitute the call message with call party number.
		/// </summary>
		/// <param name="callingRef">string represents the calling party</param>
		private void answerButtonContentFill(string callingRef)
		{
			StringBuilder content = new StringBuilder();
			content.Append(callingRef);
			content.AppendLine();
			content.AppendLine();
			content.Append(myLanguageManager.GetDisplayText("String_IncomingCallLabel"));
			Answer.Content = content.ToString();
		}

		/// <summary>
		/// used for external call to reset answer button invoking user's physical number to this toast button
		/// </summary>
		/// <param name="callingName">calling party's name</param>
		public void UpdateCallingName(string callingName)
		{
			answerButtonContentFill(callingName);
		}

		/// <summary>
		/// hid redirect button when device active provider is rest and option does not supporte redirect
		/// </summary>
		/// <returns>true or false</returns>
		private bool REST_DisableRedirect()
		{
			return myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("rest")) &&
				 "false".Equals(myConfigurationDataManager.EnableRedirect.ToLower());
		}

		/// <summary>
		/// hid redirect button when device active provider is iporest and option does not supporte redirect
		/// </summary>
		/// <returns>true or false</returns>
		private bool IPOREST_DisableRedirect()
		{
			return myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("iporest")) &&
				 "false".Equals(myConfigurationDataManager.EnableRedirect.ToLower());
		}

		/// <summary>
		/// decide whether the redirect button should be hidden
		/// </summary>
		/// <returns>true or false</returns>
		private bool disableRedirect()
		{
			// Redirect needs the conversation's redirect link and the feature enabled; for REST
			// providers the EnableRedirect setting can also turn it off.
			return !myConversation.HasConnectionURI("redirect")
				|| !SupportedFunctionsManager.isThisFuctionEnabled("redirect") || REST_DisableRedirect()
				|| IPOREST_DisableRedirect();
		}
	}
}
