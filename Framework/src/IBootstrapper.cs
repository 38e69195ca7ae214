namespace Framework {
  /// <summary>
  /// Creates every manager of the add-in and hands them out. Initialize and Enable are expected to
  /// follow in that order; Disable takes the managers down again.
  /// </summary>
  public interface IBootstrapper : IManageable {
    IConfigurationDataManager ConfigurationDataManager { get; }

    IConversationManager ConversationManager { get; }

    IContactManager ContactManager { get; }

    ICallEventHandler CallEventHandler { get; }

    ICallForwardingManager CallForwardingManager { get; }

    IEC500Manager EC500Manager { get; }

    ILanguageManager LanguageManager { get; }

    IPresenceEventHandler PresenceEventHandler { get; }

    IUserOptionsPaneManager UserOptionsPaneManager { get; }

    PreferredDeviceManager PreferredDeviceManager { get; }

    SettingsManager SettingsManager { get; }

    ClientEventListener ClientEventListener { get; }

    IAudioManager AudioManager { get; }

    IPhoneManager PhoneManager { get; }

    IPopupManager PopupManager { get; }

    IImageStore ImageStore { get; }

    IClientManager ClientManager { get; }

    IVideoManager VideoManager { get; }

    IExtRequestManager ExtRequestManager { get; }

    /// <summary>
    /// Set when the add-in is started again after a failure, so the panes show the recovering text.
    /// </summary>
    bool IsReStart { get; set; }

    /// <summary>
    /// Set by a provider that cannot go on; the application then stops (and with it the OneX
    /// engine when OneXEnginNeedStop is set too).
    /// </summary>
    bool ApplicationNeedStop { get; set; }

    bool OneXEnginNeedStop { get; set; }

    void ShutDownServices();

    /// <summary>
    /// Ends the process.
    /// </summary>
    void ShutdownAddinAndExit();

    void HandleAppAlreadyRunning();
  }
}
