using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
namespace Framework
{
	// configure settings window is used to control setting for RestProviders configuration.
	public class ConfigureSettingsWindow : SettingsWindow
	{
		private const string LOGTAG = "ConfigureSettingsWindow: ";
		// audiomanager is used to checkout playback device  
		private IAudioManager myAudioManager;
		// myPreferredDeviceManager is used to control preferred device change.
		private PreferredDeviceManager myPreferredDeviceManager;
        // my bootstrapper used to shutdown addin and exit
        private IBootstrapper myBootstrapper;
		// used to control data saved when close setting window
		private bool dataSaved;

		// used to indicate if user option pane is closed when close setting window
		private bool userOptionPaneClosed;
		// windowCancelled is set to "true" means the user cancel changes after closed the settings window.
		private bool windowCancelled;
		// restEnabled is set to "true" means the rest is active before opening the settings window.
		private bool restEnabled;
		// ipoRestEnabled is set to "true" means the ipo rest is active before opening the settings window.
		private bool ipoRestEnabled;

		/// <summary>
		/// restEnabled and ipoRestEnabled are captured once here, from the provider types available
		/// when the window opens; later provider switches do not update them.
		/// </summary>
		public ConfigureSettingsWindow(SettingsManager settingsManager, ILanguageManager languageManager,
			IPopupManager popupManager, IUserOptionsPaneManager userOptionsPaneManager, IAudioManager audioManager,
            IBootstrapper bootstrapper, PreferredDeviceManager preferredDeviceManager)
			: base(settingsManager, languageManager,popupManager, userOptionsPaneManager)
		{
			myPreferredDeviceManager = preferredDeviceManager;
			myAudioManager = audioManager;
            myBootstrapper = bootstrapper;
			Title = myLanguageManager.GetDisplayText("String_UserOptionSettings");
			restEnabled = myPreferredDeviceManager.GetProviderTypes().Contains(ProviderType.GetProviderType("rest"));
			ipoRestEnabled = myPreferredDeviceManager.GetProviderTypes().Contains(ProviderType.GetProviderType("iporest"));

			// Starts false so that Settings_Closing and Settings_Unloaded run their full logic
			// unless OptionPane_Closed sets it first.
			userOptionPaneClosed = false;
			OKButton.IsDefault = true;
		}
		// call back when setting window source has been initialized.
		public override void Settings_SourceInitialized(object sender, EventArgs e)
		{
			base.Settings_SourceInitialized(sender, e);
			// genertate UI for InProgress situation.
			((IUserOptionsPane)myUserOptionsPaneManager.GetUserOptionsPane()).
				UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_ConfigureSettingsInProgress"), true);
		}

		/// <summary>
		/// check the resource status to decide to close or not.
		/// </summary>
		/// <param name="sender"></param> 
		/// <param name="e"></param> 
		protected override void Settings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// When the options pane closed the window, no confirmation is asked and closing is
			// never cancelled.
			if (userOptionPaneClosed)
			{
				return;
			}
			// Covers the close box as well as Cancel: anything but a successful OK save asks
			// whether to abandon setup.
			if (!dataSaved)
			{
				string configureResource;
				if (restEnabled)
				{
					configureResource = "String_ConfigureSettingsWindowCancelled";
				}
				else
				{
					configureResource = "String_ConfigureSettingsWindowCancelledSC";
				}
				MessageBoxResult result =
					myPopupManager.ShowErrorMsgDialog(this, myLanguageManager.GetDisplayText(configureResource),
					MessageBoxButton.YesNo);
				if (result == MessageBoxResult.Yes)
				{
					// Yes lets the close proceed and marks the window cancelled so
					// Settings_Unloaded takes the cancel path.
					windowCancelled = true;
				}
				else
				{
					// No keeps the window open; dataSaved stays false, so the next close asks
					// again.
					e.Cancel = true;
				}
			}
		}

		public override void OptionPane_Closed(object sender, EventArgs e)
		{
			Logger.Debug("ConfigureSettingsWindow: Closing setting window user options pane closed");
			userOptionPaneClosed = true;
			Close();
		}

		protected override void Settings_Unloaded(object sender, RoutedEventArgs e)
		{
			base.Settings_Unloaded(sender, e);
			// The pane already closed, so there is nothing left to switch or update.
			if (userOptionPaneClosed)
			{
				return;
			}
			IUserOptionsPane optionPane;
			optionPane = (IUserOptionsPane)myUserOptionsPaneManager.GetUserOptionsPane();
			if (windowCancelled)
			{
				// With REST available the saved values are restored and the pane drops to phone
				// mode; without it a cancelled setup leaves nothing usable, so the add-in shuts
				// down.
				if (restEnabled)
				{
					// restore the original data values
					MySettingsManager.CancelSettingChanges();
					MySettingsManager.Configuration = false;
					// Queued on the dispatcher so the mode switch runs after the window has
					// finished unloading.
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						(System.Action)(() => optionPane.SwitchMode("phone", false)));
				}
				else
				{
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() => myBootstrapper.ShutdownAddinAndExit()));
				}

				return;
			}

			// Cleared before the worker starts so that UpdateOptionsOnSuccess does not mistake
			// this run for a failure-driven switch.
			MySettingsManager.Configuration = false;

			ProviderType activeProviderType = myPreferredDeviceManager.GetPreferredProvider().GetProviderType();
			if (activeProviderType == ProviderType.GetProviderType("cm323"))
			{
				optionPane.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_SettingToComputerMode"),
					true);
			}
			else if (activeProviderType == ProviderType.GetProviderType("cm323sc"))
			{
				optionPane.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_SettingToPhoneMode"), true);
			}

			Logger.Debug("ConfigureSettingsWindow:  backgrounding SetComputerProviderAndUpdateOptions");
			// Setting the preferred device may block, so it runs off the UI thread; all results
			// come back through the dispatcher.
			using (BackgroundWorker thread = new BackgroundWorker())
			{
				thread.DoWork +=
				  delegate(object s, DoWorkEventArgs args)
				  {
					  SetComputerProviderAndUpdateOptions();
				  };

				thread.RunWorkerAsync();
			}
		}

		protected override void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Short-circuit: settings are saved only when validation passes, and the window stays
			// open if either step fails.
			if (CurrentSelection.ValidateChanges(this) && MySettingsManager.SaveSettingChanges())
			{
				dataSaved = true;
				Close();
			}
		}

		protected override void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			dataSaved = false;
			Close();
		}

		// Sets the default provider if necessary and updates the user options accordingly
		private void SetComputerProviderAndUpdateOptions()
		{
			IProvider activeProvider = myPreferredDeviceManager.GetPreferredProvider();
			if (activeProvider == null)
				return;

			ProviderType providerType = activeProvider.GetProviderType();
			Logger.Debug("ConfigureSettingsWindow:  SetComputerProviderAndUpdateOptions: " + providerType);

			//RESTTransition is seperated from rest. we should return when the providertype is rest.
			if (providerType == ProviderType.GetProviderType("rest")
				|| providerType == ProviderType.GetProviderType("iporest"))
			{
				return;
			}

			if (myPreferredDeviceManager.SetPreferredDevice(providerType))
			{
				// SetPreferredDevice may change the active provider's type; the new type decides
				// which pane mode is shown.
				if (providerType != activeProvider.GetProviderType())
				{
					Logger.UpdateLogFile("ConfigureSettingsWindow:  SetComputerProviderAndUpdateOptions providerType changed.");
					providerType = activeProvider.GetProviderType();
				}
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Action)(() => UpdateOptionsOnSuccess(activeProvider, providerType)));
			}
			else
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Action)(() => UpdateOptionsOnFailure()));
			}
		}

		// Called after the preferred provider has been successfully set
		private void UpdateOptionsOnSuccess(IProvider activeProvider, ProviderType providerType)
		{
			// Configuration set here means a failure path has already begun its own mode switch,
			// and this late success must not override it.
			if (MySettingsManager.Configuration)
			{
				// switch mode was called by UpdateOptionsOnFailure we should let that function run the show...
				Logger.Debug("Not updating Options, another configuration error detected");
				return;
			}
			MySettingsManager.LoadAvailableSettingOptions(true); // Makes Phone Extension read-only

			if (providerType == ProviderType.GetProviderType("cm323"))
			{
				Logger.Debug("ConfigureSettingsWindow:  SetComputerProviderAndUpdateOptions: updating pane to computer");
				myUserOptionsPaneManager.updateOptionPane("computer");
			}
			else if (providerType == ProviderType.GetProviderType("cm323sc"))
			{
				Logger.Debug("ConfigureSettingsWindow:  SetComputerProviderAndUpdateOptions: updating pane to phone ");
				myUserOptionsPaneManager.updateOptionPane("phone");
			}
			else
			{
				Logger.UpdateLogFile(
					"ConfigureSettingsWindow:  SetComputerProviderAndUpdateOptions: Unexpected provider type! " +
					providerType);
				// Unknown types fall back to the computer pane but skip the volume check, which
				// runs only for the two known modes.
				myUserOptionsPaneManager.updateOptionPane("computer");
				return;
			}
			myAudioManager.CheckPlayBackDeviceVolume();
		}

		// Called after the preferred provider could NOT be set
		private void UpdateOptionsOnFailure()
		{
			IProvider activeProvider = myPreferredDeviceManager.GetPreferredProvider();
			IUserOptionsPane optionPane;
			optionPane = (IUserOptionsPane)myUserOptionsPaneManager.GetUserOptionsPane();
			// With any REST flavour available, a failure falls back to phone mode instead of
			// retrying CallManager.
			if (restEnabled || ipoRestEnabled)
			{
				optionPane.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_SettingToPhoneMode"),
					true);
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Action)(() => optionPane.SwitchMode("phone", false)));
			}
			else
			{
				// The provider failed so we should try CallManager here. Really this logic should be in the provider manager...
				if (!(activeProvider.GetProviderType() == ProviderType.GetProviderType("cm323"))
					|| !myPreferredDeviceManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323sc")))
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						(System.Action)(() => ShowErrorAndExit()));
				}
				else
				{
					optionPane.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_SettingToPhoneMode"),
						true);
					Logger.Debug("ConfigureSettingsWindow:  backgrounding SwitchComputerProviderAndUpdateOptions");
					using (BackgroundWorker thread = new BackgroundWorker())
					{
						thread.DoWork +=
						  delegate(object s, DoWorkEventArgs args)
						  {
							  SwitchComputerProviderAndUpdateOptions();
						  };

						thread.RunWorkerAsync();
					}
				}
			}
		}

		// Called from a worker thread to switch to CallManager (phone ext. mode)
		private void SwitchComputerProviderAndUpdateOptions()
		{
			Logger.Debug("ConfigureSettingsWindow:  SwitchComputerProviderAndUpdateOptions: ");
			IProvider activeProvider = myPreferredDeviceManager.GetPreferredProvider();
			IUserOptionsPane optionPane;
			optionPane = (IUserOptionsPane)myUserOptionsPaneManager.GetUserOptionsPane();

			// Only try kicking to CM mode if one of these is true   
			if (activeProvider.GetProviderEnableError() == ProviderEnableError.ExtensionInUse ||
			activeProvider.GetProviderEnableError() == ProviderEnableError.NoAudioDevices)
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Action)(() => optionPane.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_SettingToPhoneMode"), true)));

				// This blocking call runs on the worker thread; UI updates before and after it are
				// posted to the dispatcher.
				if (myPreferredDeviceManager.SetPreferredDevice(ProviderType.GetProviderType("cm323sc")))
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						(System.Action)(() => UpdateOptionsOnSuccess(activeProvider, ProviderType.GetProviderType("cm323sc"))));
				}
				else
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Action)(() => ShowErrorAndExit()));
				}
			}
			else
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Action)(() => ShowErrorAndExit()));
			}
		}

		//common function to show error and exit after configuration error with CM
		private void ShowErrorAndExit()
		{
			// The message is shown before shutdown so the user sees why the add-in exits.
			myPopupManager.ShowErrorMsg(this, myLanguageManager.GetDisplayText("String_CannotStartDueToError"));
            myBootstrapper.ShutdownAddinAndExit();
		}
	}
}
