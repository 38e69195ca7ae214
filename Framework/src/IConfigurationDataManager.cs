/*
 * Declares the settings that the rest of the framework reads. These cover REST provider and OneX
 * engine connection values, application and branding options, video and screen-saver preferences,
 * EC500 and debug switches, and some runtime state such as the last number dialed and the calls
 * open at shutdown. As an IManageable it also carries Enable, Disable and Initialize. Many values
 * are typed string even where they look numeric or boolean, such as the REST port and enable
 * flags, so any parsing falls to the caller; a few, such as OneXEnableTimeout and PIPRatio, are
 * typed int.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Framework {
  public interface IConfigurationDataManager : IManageable {
    System.Collections.Generic.IList<Framework.ProviderType> GetProviderTypes();

    RegistryHelper RegHelper {
      get;
    }

    string GetRestProviderIPAddress();

    string GetRestProviderPort();

    string GetRestProviderHttpsPort();

    string OneXProviderIPAddress {
      get;
    }

    string OneXProviderPort {
      get;
    }

    string OneXEnginePath {
      get;
    }

    string OneXEngineVersion {
      get;
    }

    string GetPbxStationNumberMaxLength();

    int OneXSetCallFwdWaitingTimer {
      get;
    }

    int OneXEnableTimeout {
      set;
      get;
    }

    /// <summary>
    /// Settable, unlike most entries here, so whoever holds this manager can change the provider at
    /// run time; GetProviderTypes returns a list of the same ProviderType.
    /// </summary>
    ProviderType ActiveProviderType {
      get;
      set;
    }

    /// <summary>
    /// Typed as ObservableCollection, so Add and Remove on the current instance raise
    /// CollectionChanged; the setter also lets a caller replace the whole collection.
    /// </summary>
    ObservableCollection<StringTel> PrepopulatedNumbers {
      set;
      get;
    }

    ObservableCollection<StringTel> AvailableTelecommuterNumbers {
      set;
      get;
    }

    string OneXLogGetSettings {
      get;
    }


    //Rest settings
    string GetRestProviderHttpsEnable();

    string GetRestProviderEnable();

    string GetRestForceNoCache();

    //1X settings
    string OneXProviderEnabled {
      get;
    }

    //GaldeviaApplicationSettings section
    string MOCVersion {
      get;
    }

    string LyncVersion {
      get;
    }

    string SwitchModeTimer {
      get;
    }

    string SupportEmailAddress {
      get;
    }

    string SystemType {
      get;
    }

    bool IsForMoc {
      get;
    }

    System.Collections.Generic.IList<string> PBXPrefixes {
      get;
    }

    void SetIPHash(string hash);

    string ProductName {
      set;
      get;
    }

    Tel LastNumberDialed {
      get;
      set;
    }

    string MessageBoxTitle {
      get;
    }

    string GetIPHash();

    bool PublishPresenceEnabled();
    
    string OneXEngineDirectory {
      get;
    }

    string OneXDataPath {
      get;
    }

    //EC500
   bool AdminEnableEC500Feature { get; set; }

   bool AdminEnableExtendCall { get; }

    //OneX
    bool OneXConfigured {
      get;
      set;
    }

    string OneXLogPath {
      get;
    }

    string ProjectPath {
      get;
    }

    string WaveFileDirectory {
      get;
    }

    //Modes Config
    void SetCallsInACallAtShutdown(string status);

    /// <summary>
    /// Returns an array of strings, while SetCallsInACallAtShutdown writes a single status string,
    /// so how one becomes the other is left to the implementation.
    /// </summary>
    string[] GetOngoingCallsAtLastShutdown();

    Tel GetVoiceMailDN();

    void SetVoiceMailDN(Tel number);

    //settings panel items and options related to video
    bool VideoAnswerWith
    {
      get;
      set;
    }

    /// <summary>
    /// PIPRatio and PIPLocation are plain ints with no range given here, so the implementation
    /// decides which values are valid.
    /// </summary>
    int PIPRatio
    {
      get;
      set;
    }

    int PIPLocation
    { get;
      set;
    }

    bool DisableScreenSaver
    {
      get;
      set;
    }

    int IncomingVideoWaitTimer
    {
      get;
      set;
    }

    int OutgoingVideoWaitTimer
    {
      get;
      set;
    }

   bool AdminEnableVideo { get; set; }

   bool isInDebugMode();

   void UpdateVideoPersonaMenu(bool videoEnabledinPersona);

   bool VideoRegistryCurrentState();

   bool VideoRegistryPersonaExists();

   bool IsOneXInDebugMode { set; get; }

   bool IsBrandingEnabled();

   /// <summary>
   /// Writes the new debug mode of the add-in, which isInDebugMode then reports; IsOneXInDebugMode
   /// keeps the state the engine last reported.
   /// </summary>
   void ChangeDebugMode(bool debugMode);

   string MyClientName { get; set; }

   string ProjectName { get; }

   string CurrentDeviceType { 
     get;
   }

   string AddinVersionNumber {
     get;
   }

   string AddinBuildNumber {
     get;
   }

   string EnableRedirect {
     get;
   }

   string EnableDTMF {
     get;
   }

   bool URLHandlerSendHash {
     get;
   }

   bool EnableCFW
   {
     get;
   }

   bool HasValidMailClient { 
     get;
   }

   uint GetGlassColor();

   uint GetGlassColorBalance();

   uint GetGlassColorGlowBalance();

   EmailMessage EmailHandler { 
     get;
   }

   string GetAddinSupportDirectory { get; }

   bool IsGaldeviaDefaultThemeEnabled { get; }

   bool ThemeInRegistry { get; set; }

   bool IsScreensaverSet { get; }

   bool IsScreensaverGPOEnabled { get; set; }

   int TelephonyMode { get; }

   bool EnableSmallPhoneIcon { get; }

  }
}
