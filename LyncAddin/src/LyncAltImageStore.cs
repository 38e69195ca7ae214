/*
 * Loads the add-in's button, dial pad, forwarding, video and contact card bitmaps from pack
 * resources and exposes each one as a property. The constructor only captures the bootstrapper's
 * configuration data manager. Nothing is loaded until Initialize calls LoadImages, which runs
 * seven group loaders; each loader builds relative pack URIs from ProjectName and hands them to
 * CreateTargetBitmapImage. The backing fields are static, so every instance shares one set of
 * images, and the latest load or setter call is what all instances return. Until some instance has
 * been initialized, every getter returns null, and Enable and Disable leave the stored images
 * untouched.
 */
using System;

using System.Windows;
using Framework;
using System.Windows.Media.Imaging;

namespace LyncAddin
{
    /// <summary>
    /// As an IImageStore it is read through its properties, and as an IManageable it answers
    /// Initialize, Enable and Disable. The files follow a suffix scheme shown by the loaders: MO
    /// for mouse over, MD for mouse down, SEL for selected, SELMO for selected mouse over and ON
    /// for the active state. The dial pad keys use _pressed and _rollover instead, and the
    /// voicemail and video files use hyphenated suffixes.
    /// </summary>
    public class LyncAltImageStore : IImageStore, IManageable
    {
        private const string LOGTAG = "AlternativeImageStore: ";

        /// <summary>
        /// Held for the life of the store; the constructor reads ConfigurationDataManager from it
        /// once, and no other member here touches it afterwards.
        /// </summary>
        private LyncBootstrapper myBootstrapper;
        /// <summary>
        /// Captured once at construction but read again for every URI, so ProjectName is taken when
        /// Initialize runs, not when the store is built. If the bootstrapper's
        /// ConfigurationDataManager was null when the constructor ran, every loader throws a
        /// NullReferenceException on its first line and no image is set.
        /// </summary>
        private IConfigurationDataManager myConfigurationDataManager;

        /// <summary>
        /// Does no loading and no validation. A null bootstrapper throws a NullReferenceException
        /// here, because its ConfigurationDataManager is read immediately.
        /// </summary>
        public LyncAltImageStore(LyncBootstrapper bootstrapper)
        {
            this.myBootstrapper = bootstrapper;
            this.myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
        }

        /// <summary>
        /// Must run before the properties hold any images. Calling it again builds a fresh
        /// BitmapImage for every property and overwrites the static fields. UI that already holds
        /// the old objects keeps them, while later reads through any instance get the new ones.
        /// </summary>
        public void Initialize()
        {
            // The log line is written before loading starts, so it appears even when a resource
            // fails and LoadImages throws part way through.
            Logger.UpdateLogFile("AlternativeImageStore: Load all images files.");
            // Loading runs synchronously on the calling thread. The images are WPF
            // DispatcherObjects and are never frozen, so they can be used only on the thread that
            // ran this call.
            this.LoadImages();
        }

        #region Common Settings Image Properties
        /// <summary>
        /// Set by LoadAlternativeGeneralImages from alticons/alttheme.png. Its static field is
        /// declared with the contact card fields, even though the property sits in the settings
        /// region.
        /// </summary>
        public BitmapImage GaldeviaDefaultThemeImage
        {
            get { return galdeviaDefaultThemeImage; }
            set { galdeviaDefaultThemeImage = value; }
        }

        /// <summary>
        /// Set by LoadAlternativeGeneralImages from alticons/classictheme.png, so neither theme
        /// property shares its name with its file.
        /// </summary>
        public BitmapImage GaldeviaLiteThemeImage
        {
            get { return galdeviaLiteThemeImage; }
            set { galdeviaLiteThemeImage = value; }
        }

        #endregion

        #region Common Dial Pad Image Properties
        /// <summary>
        /// The three end call images are grouped with the dial pad. They are assigned by
        /// LoadAlternativeCallControlImages from alticons (endcall2.png, endcallMO.png,
        /// endcallMD.png), not by LoadCommonDialPadKeyImages.
        /// </summary>
        public BitmapImage EndCallImage
        {
            get { return endCallImage; }
            set { endCallImage = value; }
        }

        public BitmapImage EndCallImageMouseOver
        {
            get { return endCallImageMouseOver; }
            set { endCallImageMouseOver = value; }
        }

        public BitmapImage EndCallImageMouseDown
        {
            get { return endCallImageMouseDown; }
            set { endCallImageMouseDown = value; }
        }

        /// <summary>
        /// Loaded from icons/CloseDialPad.png by LoadCommonDialPadKeyImages, which fills every
        /// DialPadKey property in this region from the icons folder.
        /// </summary>
        public BitmapImage DialPadKeyCloseImage
        {
            get { return dialPadKeyCloseImage; }
            set { dialPadKeyCloseImage = value; }
        }

        /// <summary>
        /// Idle key faces come from B0.png through B9.png, Bstar.png and Bsharp.png. For example,
        /// DialPadKey7Image resolves to icons/B7.png.
        /// </summary>
        public BitmapImage DialPadKey0Image
        {
            get { return dialPadKey0Image; }
            set { dialPadKey0Image = value; }
        }

        public BitmapImage DialPadKey1Image
        {
            get { return dialPadKey1Image; }
            set { dialPadKey1Image = value; }
        }

        public BitmapImage DialPadKey2Image
        {
            get { return dialPadKey2Image; }
            set { dialPadKey2Image = value; }
        }

        public BitmapImage DialPadKey3Image
        {
            get { return dialPadKey3Image; }
            set { dialPadKey3Image = value; }
        }

        public BitmapImage DialPadKey4Image
        {
            get { return dialPadKey4Image; }
            set { dialPadKey4Image = value; }
        }

        public BitmapImage DialPadKey5Image
        {
            get { return dialPadKey5Image; }
            set { dialPadKey5Image = value; }
        }

        public BitmapImage DialPadKey6Image
        {
            get { return dialPadKey6Image; }
            set { dialPadKey6Image = value; }
        }

        public BitmapImage DialPadKey7Image
        {
            get { return dialPadKey7Image; }
            set { dialPadKey7Image = value; }
        }

        public BitmapImage DialPadKey8Image
        {
            get { return dialPadKey8Image; }
            set { dialPadKey8Image = value; }
        }

        public BitmapImage DialPadKey9Image
        {
            get { return dialPadKey9Image; }
            set { dialPadKey9Image = value; }
        }

        /// <summary>
        /// The star and sharp keys are spelled out as words in their file names: Bstar.png for this
        /// property and Bsharp.png for the next.
        /// </summary>
        public BitmapImage DialPadKeyStarImage
        {
            get { return dialPadKeyStarImage; }
            set { dialPadKeyStarImage = value; }
        }

        public BitmapImage DialPadKeySharpImage
        {
            get { return dialPadKeySharpImage; }
            set { dialPadKeySharpImage = value; }
        }

        /// <summary>
        /// Pressed faces add _pressed to the idle file name, so DialPadKey0PressImage loads
        /// icons/B0_pressed.png and DialPadKeySharpPressImage loads icons/Bsharp_pressed.png.
        /// </summary>
        public BitmapImage DialPadKey0PressImage
        {
            get { return dialPadKey0PressImage; }
            set { dialPadKey0PressImage = value; }
        }

        public BitmapImage DialPadKey1PressImage
        {
            get { return dialPadKey1PressImage; }
            set { dialPadKey1PressImage = value; }
        }

        public BitmapImage DialPadKey2PressImage
        {
            get { return dialPadKey2PressImage; }
            set { dialPadKey2PressImage = value; }
        }

        public BitmapImage DialPadKey3PressImage
        {
            get { return dialPadKey3PressImage; }
            set { dialPadKey3PressImage = value; }
        }

        public BitmapImage DialPadKey4PressImage
        {
            get { return dialPadKey4PressImage; }
            set { dialPadKey4PressImage = value; }
        }

        public BitmapImage DialPadKey5PressImage
        {
            get { return dialPadKey5PressImage; }
            set { dialPadKey5PressImage = value; }
        }

        public BitmapImage DialPadKey6PressImage
        {
            get { return dialPadKey6PressImage; }
            set { dialPadKey6PressImage = value; }
        }

        public BitmapImage DialPadKey7PressImage
        {
            get { return dialPadKey7PressImage; }
            set { dialPadKey7PressImage = value; }
        }

        public BitmapImage DialPadKey8PressImage
        {
            get { return dialPadKey8PressImage; }
            set { dialPadKey8PressImage = value; }
        }

        public BitmapImage DialPadKey9PressImage
        {
            get { return dialPadKey9PressImage; }
            set { dialPadKey9PressImage = value; }
        }

        public BitmapImage DialPadKeyStarPressImage
        {
            get { return dialPadKeyStarPressImage; }
            set { dialPadKeyStarPressImage = value; }
        }

        public BitmapImage DialPadKeySharpPressImage
        {
            get { return dialPadKeySharpPressImage; }
            set { dialPadKeySharpPressImage = value; }
        }

        /// <summary>
        /// Rollover faces add _rollover to the idle name. The loader assigns keys 1 to 9 first and
        /// then 0, star and sharp; since each property is set exactly once, that order changes
        /// nothing.
        /// </summary>
        public BitmapImage DialPadKey0RolloverImage
        {
            get { return dialPadKey0RolloverImage; }
            set { dialPadKey0RolloverImage = value; }
        }

        public BitmapImage DialPadKey1RolloverImage
        {
            get { return dialPadKey1RolloverImage; }
            set { dialPadKey1RolloverImage = value; }
        }

        public BitmapImage DialPadKey2RolloverImage
        {
            get { return dialPadKey2RolloverImage; }
            set { dialPadKey2RolloverImage = value; }
        }

        public BitmapImage DialPadKey3RolloverImage
        {
            get { return dialPadKey3RolloverImage; }
            set { dialPadKey3RolloverImage = value; }
        }

        public BitmapImage DialPadKey4RolloverImage
        {
            get { return dialPadKey4RolloverImage; }
            set { dialPadKey4RolloverImage = value; }
        }

        public BitmapImage DialPadKey5RolloverImage
        {
            get { return dialPadKey5RolloverImage; }
            set { dialPadKey5RolloverImage = value; }
        }

        public BitmapImage DialPadKey6RolloverImage
        {
            get { return dialPadKey6RolloverImage; }
            set { dialPadKey6RolloverImage = value; }
        }

        public BitmapImage DialPadKey7RolloverImage
        {
            get { return dialPadKey7RolloverImage; }
            set { dialPadKey7RolloverImage = value; }
        }

        public BitmapImage DialPadKey8RolloverImage
        {
            get { return dialPadKey8RolloverImage; }
            set { dialPadKey8RolloverImage = value; }
        }

        public BitmapImage DialPadKey9RolloverImage
        {
            get { return dialPadKey9RolloverImage; }
            set { dialPadKey9RolloverImage = value; }
        }

        public BitmapImage DialPadKeyStarRolloverImage
        {
            get { return dialPadKeyStarRolloverImage; }
            set { dialPadKeyStarRolloverImage = value; }
        }

        public BitmapImage DialPadKeySharpRolloverImage
        {
            get { return dialPadKeySharpRolloverImage; }
            set { dialPadKeySharpRolloverImage = value; }
        }
        #endregion

        #region Common Settings Panel Image Properties

        /// <summary>
        /// The property name differs from its backing field, galdeviaLogoImage. Search by the field
        /// name when tracing uses.
        /// </summary>
        public BitmapImage GaldeviaLogImage
        {
            get { return galdeviaLogoImage; }
            set { galdeviaLogoImage = value; }
        }

        /// <summary>
        /// Loaded by LoadCommonSettingsPanelImages from icons/toastAccept.PNG. That file and folder
        /// differ from those of ToastAcceptImage, which uses alticons/Accept.png. Its static field
        /// is declared among the video fields.
        /// </summary>
        public BitmapImage BigPhoneButtonImage
        {
            get { return bigPhoneButtonImage; }
            set { bigPhoneButtonImage = value; }
        }

        /// <summary>
        /// Loaded from icons/SmallPhoneIcon.PNG, and the mouse over variant below from
        /// icons/SmallPhoneMouseOverIcon.PNG. Both are set together with the settings panel images.
        /// </summary>
        public BitmapImage SmallPhoneButtonImage
        {
            get { return smallPhoneButtonImage; }
            set { smallPhoneButtonImage = value; }
        }

        public BitmapImage SmallPhoneButtonMouseoverImage
        {
            get { return smallPhoneButtonMouseoverImage; }
            set { smallPhoneButtonMouseoverImage = value; }
        }

        /// <summary>
        /// The settings button has five states, loaded from icons/settings.png plus the settingsMO,
        /// settingsMD, settingsSEL and settingsSELMO files.
        /// </summary>
        public BitmapImage SettingsImage
        {
            get { return settingsImage; }
            set { settingsImage = value; }
        }

        public BitmapImage SettingsImageMouseOver
        {
            get { return settingsImageMouseOver; }
            set { settingsImageMouseOver = value; }
        }

        public BitmapImage SettingsImageMouseDown
        {
            get { return settingsImageMouseDown; }
            set { settingsImageMouseDown = value; }
        }

        /// <summary>
        /// The Selected and SelectedMouseOver properties map to the SEL and SELMO fields and files.
        /// The desk phone properties below follow the same mapping.
        /// </summary>
        public BitmapImage SettingsImageSelected
        {
            get { return settingsImageSEL; }
            set { settingsImageSEL = value; }
        }

        public BitmapImage SettingsImageSelectedMouseOver
        {
            get { return settingsImageSELMO; }
            set { settingsImageSELMO = value; }
        }

        /// <summary>
        /// Loaded from icons/deskphone.png. The three UseTelecommuter properties load the same
        /// deskphone files, but each load creates its own BitmapImage, so the two sets are separate
        /// objects that can be replaced independently.
        /// </summary>
        public BitmapImage DeskPhoneImage
        {
            get { return deskPhoneImage; }
            set { deskPhoneImage = value; }
        }

        public BitmapImage DeskPhoneImageMouseOver
        {
            get { return deskPhoneImageMouseOver; }
            set { deskPhoneImageMouseOver = value; }
        }

        public BitmapImage DeskPhoneImageMouseDown
        {
            get { return deskPhoneImageMouseDown; }
            set { deskPhoneImageMouseDown = value; }
        }

        public BitmapImage DeskPhoneImageSelected
        {
            get { return deskPhoneImageSEL; }
            set { deskPhoneImageSEL = value; }
        }

        public BitmapImage DeskPhoneImageSelectedMouseOver
        {
            get { return deskPhoneImageSELMO; }
            set { deskPhoneImageSELMO = value; }
        }

        /// <summary>
        /// Loaded from icons/useComputer.png, with MO, MD, SEL and SELMO variants for the remaining
        /// four computer properties.
        /// </summary>
        public BitmapImage UseComputerImage
        {
            get { return useComputerImage; }
            set { useComputerImage = value; }
        }

        public BitmapImage UseComputerImageMouseOver
        {
            get { return useComputerImageMouseOver; }
            set { useComputerImageMouseOver = value; }
        }

        public BitmapImage UseComputerImageMouseDown
        {
            get { return useComputerImageMouseDown; }
            set { useComputerImageMouseDown = value; }
        }

        /// <summary>
        /// Reuses icons/deskphone.png. Unlike the desk phone and computer sets, the telecommuter
        /// set has only idle, mouse over and mouse down states.
        /// </summary>
        public BitmapImage UseTelecommuterImage
        {
            get { return useTelecommuterImage; }
            set { useTelecommuterImage = value; }
        }

        public BitmapImage UseTelecommuterImageMouseDown
        {
            get { return useTelecommuterImageMouseDown; }
            set { useTelecommuterImageMouseDown = value; }
        }

        public BitmapImage UseTelecommuterImageMouseOver
        {
            get { return useTelecommuterImageMouseOver; }
            set { useTelecommuterImageMouseOver = value; }
        }

        public BitmapImage UseComputerImageSelected
        {
            get { return useComputerImageSelected; }
            set { useComputerImageSelected = value; }
        }

        public BitmapImage UseComputerImageSelectedMouseOver
        {
            get { return useComputerImageSelectedMouseOver; }
            set { useComputerImageSelectedMouseOver = value; }
        }

        /// <summary>
        /// Loaded from icons/conf.png together with the settings panel images, not with the
        /// conference buttons, which come from alticons.
        /// </summary>
        public BitmapImage ContactCardConfImage
        {
            get { return contactCardConfImage; }
            set { contactCardConfImage = value; }
        }

        #endregion

        #region Call Control Panel Image Properties
        /// <summary>
        /// Every property in this region is loaded by LoadAlternativeCallControlImages from the
        /// alticons folder. The dial pad toggle's selected state uses dialpadSel.png.
        /// </summary>
        public BitmapImage DialPadImage
        {
            get { return dialPadImage; }
            set { dialPadImage = value; }
        }

        public BitmapImage DialPadImageMouseOver
        {
            get { return dialPadImageMouseOver; }
            set { dialPadImageMouseOver = value; }
        }

        public BitmapImage DialPadImageMouseDown
        {
            get { return dialPadImageMouseDown; }
            set { dialPadImageMouseDown = value; }
        }

        public BitmapImage DialPadImageSelected
        {
            get { return dialPadImageSelected; }
            set { dialPadImageSelected = value; }
        }

        /// <summary>
        /// The idle hold image comes from holdcall1.png, while its mouse over and on states use
        /// holdcallMO.png and holdcallON.png.
        /// </summary>
        public BitmapImage HoldCallImage
        {
            get { return holdCallImage; }
            set { holdCallImage = value; }
        }

        public BitmapImage HoldCallImageMouseOver
        {
            get { return holdCallImageMouseOver; }
            set { holdCallImageMouseOver = value; }
        }

        public BitmapImage HoldCallImageON
        {
            get { return holdCallImageON; }
            set { holdCallImageON = value; }
        }

        /// <summary>
        /// Mute and unmute are separate image sets. This family uses Unmute.png, UnmuteMO.png and
        /// UnmuteON.png, while MuteImage uses Mute.png and MuteMO.png. The mute family has no ON
        /// image.
        /// </summary>
        public BitmapImage UnmuteImage
        {
            get { return unmuteImage; }
            set { unmuteImage = value; }
        }

        public BitmapImage MuteImage
        {
            get { return muteImage; }
            set { muteImage = value; }
        }

        public BitmapImage UnmuteImageMouseOver
        {
            get { return unmuteImageMouseOver; }
            set { unmuteImageMouseOver = value; }
        }

        public BitmapImage UnmuteImageON
        {
            get { return unmuteImageON; }
            set { unmuteImageON = value; }
        }

        public BitmapImage MuteImageMouseOver
        {
            get { return muteImageMouseOver; }
            set { muteImageMouseOver = value; }
        }

        /// <summary>
        /// Loaded from alticons/conference.png, with conferenceMO.png and conferenceMD.png for the
        /// two states below.
        /// </summary>
        public BitmapImage ConferenceImage
        {
            get { return conferenceImage; }
            set { conferenceImage = value; }
        }

        public BitmapImage ConferenceImageMouseOver
        {
            get { return conferenceImageMouseOver; }
            set { conferenceImageMouseOver = value; }
        }

        public BitmapImage ConferenceImageMouseDown
        {
            get { return conferenceImageMouseDown; }
            set { conferenceImageMouseDown = value; }
        }

        /// <summary>
        /// The toast's accept, decline and background images come from alticons/Accept.png,
        /// Decline.png and ToastBkg.png.
        /// </summary>
        public BitmapImage ToastAcceptImage
        {
            get { return toastAcceptImage; }
            set { toastAcceptImage = value; }
        }

        public BitmapImage ToastDeclineImage
        {
            get { return toastDeclineImage; }
            set { toastDeclineImage = value; }
        }

        public BitmapImage ToastBkgImage
        {
            get { return toastBkgImage; }
            set { toastBkgImage = value; }
        }

        public BitmapImage VerticalBarImage
        {
            get { return verticalBarImage; }
            set { verticalBarImage = value; }
        }

        /// <summary>
        /// The idle state is makecall1.png, while the mouse over and mouse down states use
        /// MakecallMO.png and MakecallMD.png.
        /// </summary>
        public BitmapImage MakeCallImage
        {
            get { return makeCallImage; }
            set { makeCallImage = value; }
        }

        public BitmapImage MakeCallImageMouseOver
        {
            get { return makeCallImageMouseOver; }
            set { makeCallImageMouseOver = value; }
        }

        public BitmapImage MakeCallImageMouseDown
        {
            get { return makeCallImageMouseDown; }
            set { makeCallImageMouseDown = value; }
        }

        public BitmapImage TransferCallImage
        {
            get { return transferCallImage; }
            set { transferCallImage = value; }
        }

        public BitmapImage TransferCallImageMouseOver
        {
            get { return transferCallImageMouseOver; }
            set { transferCallImageMouseOver = value; }
        }

        public BitmapImage TransferCallImageMouseDown
        {
            get { return transferCallImageMouseDown; }
            set { transferCallImageMouseDown = value; }
        }

        /// <summary>
        /// Loaded from speaker_disabled.png. The other speaker images form an on family (speakeron
        /// files) and a muted family (speakermuted files), and only the muted family has an ON
        /// state.
        /// </summary>
        public BitmapImage SpeakDisabledImage
        {
            get { return speakDisabledImage; }
            set { speakDisabledImage = value; }
        }

        public BitmapImage SpeakOnImage
        {
            get { return speakOnImage; }
            set { speakOnImage = value; }
        }

        public BitmapImage SpeakOnImageMouseOver
        {
            get { return speakOnImageMouseOver; }
            set { speakOnImageMouseOver = value; }
        }

        public BitmapImage SpeakOnImageMouseDown
        {
            get { return speakOnImageMouseDown; }
            set { speakOnImageMouseDown = value; }
        }

        public BitmapImage SpeakMutedImage
        {
            get { return speakMutedImage; }
            set { speakMutedImage = value; }
        }

        public BitmapImage SpeakMutedImageMouseOver
        {
            get { return speakMutedImageMouseOver; }
            set { speakMutedImageMouseOver = value; }
        }

        public BitmapImage SpeakMutedImageMouseDown
        {
            get { return speakMutedImageMouseDown; }
            set { speakMutedImageMouseDown = value; }
        }

        public BitmapImage SpeakMutedImageON
        {
            get { return speakMutedImageON; }
            set { speakMutedImageON = value; }
        }

        /// <summary>
        /// Loaded from alticons/arrow.png as the last call control image.
        /// </summary>
        public BitmapImage ArrowImage
        {
            get { return arrowImage; }
            set { arrowImage = value; }
        }
        #endregion

        #region Common Forwarding Image Properties
        /// <summary>
        /// In this region the backing field names (forwarding, forwarding_off,
        /// forwarding_voicemail) follow the file names rather than the property names. All of these
        /// images are loaded from icons by LoadCommonForwardingImages.
        /// </summary>
        public BitmapImage ForwardingImage
        {
            get { return forwarding; }
            set { forwarding = value; }
        }

        public BitmapImage ForwardingOffImage
        {
            get { return forwarding_off; }
            set { forwarding_off = value; }
        }

        public BitmapImage ForwardingImageMouseOver
        {
            get { return forwardingImageMouseOver; }
            set { forwardingImageMouseOver = value; }
        }

        public BitmapImage ForwardingImageMouseDown
        {
            get { return forwardingImageMouseDown; }
            set { forwardingImageMouseDown = value; }
        }

        public BitmapImage ForwardingImageSelected
        {
            get { return forwardingImageSelected; }
            set { forwardingImageSelected = value; }
        }

        public BitmapImage ForwardingImageSelectedMouseOver
        {
            get { return forwardingImageSelectedMouseOver; }
            set { forwardingImageSelectedMouseOver = value; }
        }

        /// <summary>
        /// Voicemail files use hyphenated suffixes. MouseDown loads forwarding_voicemail-MD.png,
        /// MouseOver loads -MO, Selected loads -ON and SelectedMouseOver loads -ONMD.
        /// </summary>
        public BitmapImage ForwardingVoiceMailImage
        {
            get { return forwarding_voicemail; }
            set { forwarding_voicemail = value; }
        }

        public BitmapImage ForwardingVoiceMailImageMouseDown
        {
            get { return forwardingVoiceMailImageMouseDown; }
            set { forwardingVoiceMailImageMouseDown = value; }
        }

        public BitmapImage ForwardingVoiceMailImageMouseOver
        {
            get { return forwardingVoiceMailImageMouseOver; }
            set { forwardingVoiceMailImageMouseOver = value; }
        }

        public BitmapImage ForwardingVoiceMailImageSelected
        {
            get { return forwardingVoiceMailImageSelected; }
            set { forwardingVoiceMailImageSelected = value; }
        }

        public BitmapImage ForwardingVoiceMailImageSelectedMouseOver
        {
            get { return forwardingVoiceMailImageSelectedMouseOver; }
            set { forwardingVoiceMailImageSelectedMouseOver = value; }
        }
        #endregion

        #region Common Video Image Properties
        /// <summary>
        /// Assigned by LoadCommonSettingsPanelImages from icons/VideoWarning.png. VideoWarningImage
        /// is assigned in the same method from icons/VideoWarning.PNG, which differs only in the
        /// case of the extension, and each property gets its own BitmapImage.
        /// </summary>
        public BitmapImage DisclaimerImage
        {
            get { return disclaimerImage; }
            set { disclaimerImage = value; }
        }

        /// <summary>
        /// From here on, the video images are loaded from alticons by LoadAlternativeVideoImages.
        /// The exceptions are VideoWarningImage, which comes from the settings panel loader, and
        /// the chevrons, which come from the general loader.
        /// </summary>
        public BitmapImage NoCameraImage
        {
            get { return noCameraImage; }
            set { noCameraImage = value; }
        }

        public BitmapImage VideoActiveImage
        {
            get { return videoActiveImage; }
            set { videoActiveImage = value; }
        }

        public BitmapImage VideoActiveImageMouseOver
        {
            get { return videoActiveImageMouseOver; }
            set { videoActiveImageMouseOver = value; }
        }

        public BitmapImage VideoActiveImageMouseDown
        {
            get { return videoActiveImageMouseDown; }
            set { videoActiveImageMouseDown = value; }
        }

        /// <summary>
        /// Loaded from videoPending.PNG, so the inactive state shows the pending artwork.
        /// </summary>
        public BitmapImage VideoInactiveImage
        {
            get { return videoInactiveImage; }
            set { videoInactiveImage = value; }
        }

        /// <summary>
        /// The video mute family loads the videoPause files (videoPause, videoPauseMO,
        /// videoPauseMD, videoPauseON). VideoPausedImage below is a separate file, videoPaused.png.
        /// </summary>
        public BitmapImage VideoMuteImage
        {
            get { return videoMuteImage; }
            set { videoMuteImage = value; }
        }

        public BitmapImage VideoMuteImageMouseOver
        {
            get { return videoMuteImageMouseOver; }
            set { videoMuteImageMouseOver = value; }
        }

        public BitmapImage VideoMuteImageMouseDown
        {
            get { return videoMuteImageMouseDown; }
            set { videoMuteImageMouseDown = value; }
        }

        public BitmapImage VideoMuteImageON
        {
            get { return videoMuteImageON; }
            set { videoMuteImageON = value; }
        }

        public BitmapImage VideoCloseImage
        {
            get { return videoCloseImage; }
            set { videoCloseImage = value; }
        }

        public BitmapImage VideoCloseImageMouseOver
        {
            get { return videoCloseImageMouseOver; }
            set { videoCloseImageMouseOver = value; }
        }

        public BitmapImage VideoCloseImageMouseDown
        {
            get { return videoCloseImageMouseDown; }
            set { videoCloseImageMouseDown = value; }
        }

        public BitmapImage VideoPausedImage
        {
            get { return videoPausedImage; }
            set { videoPausedImage = value; }
        }

        /// <summary>
        /// The chevron properties are assigned by LoadAlternativeGeneralImages, not
        /// LoadAlternativeVideoImages, from the chevron files in alticons.
        /// </summary>
        public BitmapImage ChevronImage
        {
            get { return chevronImage; }
            set { chevronImage = value; }
        }

        public BitmapImage ChevronAltImage
        {
            get { return chevronAltImage; }
            set { chevronAltImage = value; }
        }

        /// <summary>
        /// Loaded from chevronAltBlack.png. Neither Alt variant has mouse over or mouse down
        /// images.
        /// </summary>
        public BitmapImage ChevronAltBlackImage
        {
            get { return chevronAltBlackImage; }
            set { chevronAltBlackImage = value; }
        }

        public BitmapImage ChevronImageMouseOver
        {
            get { return chevronImageMouseOver; }
            set { chevronImageMouseOver = value; }
        }

        public BitmapImage ChevronImageMouseDown
        {
            get { return chevronImageMouseDown; }
            set { chevronImageMouseDown = value; }
        }

        public BitmapImage ChevronGreenImage
        {
            get { return chevronGreenImage; }
            set { chevronGreenImage = value; }
        }

        public BitmapImage ChevronGreenImageMouseOver
        {
            get { return chevronGreenImageMouseOver; }
            set { chevronGreenImageMouseOver = value; }
        }

        public BitmapImage ChevronGreenImageMouseDown
        {
            get { return chevronGreenImageMouseDown; }
            set { chevronGreenImageMouseDown = value; }
        }

        /// <summary>
        /// Assigned by LoadCommonSettingsPanelImages from the icons folder, unlike the other video
        /// status images, which come from alticons.
        /// </summary>
        public BitmapImage VideoWarningImage
        {
            get { return videoWarningImage; }
            set
            {
                videoWarningImage = value;
            }
        }

        /// <summary>
        /// Loaded by LoadAlternativeVideoImages from alticons/VideoInfo.PNG.
        /// </summary>
        public BitmapImage VideoInformationImage
        {
            get { return videoInformationImage; }
            set
            {
                videoInformationImage = value;
            }
        }

        /// <summary>
        /// Loaded from MakeVideoCall-Idle.png, MakeVideoCall-MO.png and MakeVideoCall-MD.png. The
        /// VideoMaybe images below use the same Idle, MO and MD naming with the VideoMaybe prefix.
        /// </summary>
        public BitmapImage EscalateToVideoImage
        {
            get { return escalateToVideoImage; }
            set { escalateToVideoImage = value; }
        }

        public BitmapImage EscalateToVideoImageMouseOver
        {
            get { return escalateToVideoImageMouseOver; }
            set { escalateToVideoImageMouseOver = value; }
        }

        public BitmapImage EscalateToVideoImageMouseDown
        {
            get { return escalateToVideoImageMouseDown; }
            set { escalateToVideoImageMouseDown = value; }
        }

        public BitmapImage VideoMaybeImage
        {
            get { return videoMaybeImage; }
            set { videoMaybeImage = value; }
        }

        public BitmapImage VideoMaybeImageMouseOver
        {
            get { return videoMaybeImageMouseOver; }
            set { videoMaybeImageMouseOver = value; }
        }

        public BitmapImage VideoMaybeImageMouseDown
        {
            get { return videoMaybeImageMouseDown; }
            set { videoMaybeImageMouseDown = value; }
        }

        #endregion

        #region Alternative Contact Card Image Properties
        /// <summary>
        /// Loaded by LoadAlternativeGeneralImages from alticons/ASeparator.png, not by the phone
        /// type loader that fills the rest of this region.
        /// </summary>
        public BitmapImage ASeparator
        {
            get { return aSeparator; }
            set { aSeparator = value; }
        }

        /// <summary>
        /// The home, work, mobile and other images come from alticons/home.png, work.png,
        /// mobile.png and other.png through LoadPhoneTypeImages.
        /// </summary>
        public BitmapImage HomeImage
        {
            get { return homeImage; }
            set { homeImage = value; }
        }

        public BitmapImage WorkImage
        {
            get { return workImage; }
            set { workImage = value; }
        }

        public BitmapImage MobileImage
        {
            get { return mobileImage; }
            set { mobileImage = value; }
        }

        public BitmapImage OtherImage
        {
            get { return otherImage; }
            set { otherImage = value; }
        }
        #endregion

        #region Image Properties

        /// <summary>
        /// Has no backing field, so no loader sets it. The getter returns null and any assigned
        /// value is discarded, so callers must handle a null image for this property.
        /// </summary>
        public BitmapImage RetrieveCallImage
        {
            get { return null; }
            set { }
        }

        #endregion

        /// <summary>
        /// Reports success and changes nothing. Images loaded by Initialize stay in the static
        /// fields whether the store is enabled or disabled.
        /// </summary>
        public bool Enable()
        {
            return true;
        }

        /// <summary>
        /// Also returns true without releasing any image, so a disabled store still serves every
        /// property it loaded.
        /// </summary>
        public bool Disable()
        {
            return true;
        }

        #region Common Dial Pad Image Properties
        /// <summary>
        /// Static storage shared by all instances. The instance properties only read and write
        /// these fields, so two stores in one process cannot hold different images. Each field
        /// stays null until its loader has run.
        /// </summary>
        private static BitmapImage endCallImage;
        private static BitmapImage endCallImageMouseOver;
        private static BitmapImage endCallImageMouseDown;
        private static BitmapImage dialPadKeyCloseImage;
        private static BitmapImage dialPadKey0Image;
        private static BitmapImage dialPadKey1Image;
        private static BitmapImage dialPadKey2Image;
        private static BitmapImage dialPadKey3Image;
        private static BitmapImage dialPadKey4Image;
        private static BitmapImage dialPadKey5Image;
        private static BitmapImage dialPadKey6Image;
        private static BitmapImage dialPadKey7Image;
        private static BitmapImage dialPadKey8Image;
        private static BitmapImage dialPadKey9Image;
        private static BitmapImage dialPadKeyStarImage;
        private static BitmapImage dialPadKeySharpImage;
        private static BitmapImage dialPadKey0PressImage;
        private static BitmapImage dialPadKey1PressImage;
        private static BitmapImage dialPadKey2PressImage;
        private static BitmapImage dialPadKey3PressImage;
        private static BitmapImage dialPadKey4PressImage;
        private static BitmapImage dialPadKey5PressImage;
        private static BitmapImage dialPadKey6PressImage;
        private static BitmapImage dialPadKey7PressImage;
        private static BitmapImage dialPadKey8PressImage;
        private static BitmapImage dialPadKey9PressImage;
        private static BitmapImage dialPadKeyStarPressImage;
        private static BitmapImage dialPadKeySharpPressImage;
        private static BitmapImage dialPadKey0RolloverImage;
        private static BitmapImage dialPadKey1RolloverImage;
        private static BitmapImage dialPadKey2RolloverImage;
        private static BitmapImage dialPadKey3RolloverImage;
        private static BitmapImage dialPadKey4RolloverImage;
        private static BitmapImage dialPadKey5RolloverImage;
        private static BitmapImage dialPadKey6RolloverImage;
        private static BitmapImage dialPadKey7RolloverImage;
        private static BitmapImage dialPadKey8RolloverImage;
        private static BitmapImage dialPadKey9RolloverImage;
        private static BitmapImage dialPadKeyStarRolloverImage;
        private static BitmapImage dialPadKeySharpRolloverImage;
        #endregion

        #region Common Settings Panel Image Properties
        private static BitmapImage galdeviaLogoImage;
        private static BitmapImage settingsImage;
        private static BitmapImage settingsImageMouseOver;
        private static BitmapImage settingsImageMouseDown;
        private static BitmapImage settingsImageSEL;
        private static BitmapImage settingsImageSELMO;
        private static BitmapImage deskPhoneImage;
        private static BitmapImage deskPhoneImageMouseOver;
        private static BitmapImage deskPhoneImageMouseDown;
        private static BitmapImage deskPhoneImageSEL;
        private static BitmapImage deskPhoneImageSELMO;
        private static BitmapImage useComputerImage;
        private static BitmapImage useComputerImageMouseOver;
        private static BitmapImage useComputerImageMouseDown;
        private static BitmapImage useComputerImageSelected;
        private static BitmapImage useComputerImageSelectedMouseOver;
        private static BitmapImage useTelecommuterImage;
        private static BitmapImage useTelecommuterImageMouseOver;
        private static BitmapImage useTelecommuterImageMouseDown;
        private static BitmapImage contactCardConfImage;
        #endregion

        #region Call Control Panel Image Properties
        /// <summary>
        /// Every field in this block is filled by LoadAlternativeCallControlImages, which also
        /// fills the three end call fields declared with the dial pad.
        /// </summary>
        private static BitmapImage dialPadImage;
        private static BitmapImage dialPadImageMouseOver;
        private static BitmapImage dialPadImageMouseDown;
        private static BitmapImage dialPadImageSelected;
        private static BitmapImage holdCallImage;
        private static BitmapImage holdCallImageMouseOver;
        private static BitmapImage holdCallImageON;
        private static BitmapImage unmuteImage;
        private static BitmapImage muteImage;
        private static BitmapImage unmuteImageMouseOver;
        private static BitmapImage muteImageMouseOver;
        private static BitmapImage unmuteImageON;
        private static BitmapImage conferenceImage;
        private static BitmapImage conferenceImageMouseOver;
        private static BitmapImage conferenceImageMouseDown;
        private static BitmapImage toastAcceptImage;
        private static BitmapImage toastDeclineImage;
        private static BitmapImage toastBkgImage;
        private static BitmapImage verticalBarImage;
        private static BitmapImage makeCallImage;
        private static BitmapImage makeCallImageMouseOver;
        private static BitmapImage makeCallImageMouseDown;
        private static BitmapImage transferCallImage;
        private static BitmapImage transferCallImageMouseOver;
        private static BitmapImage transferCallImageMouseDown;
        private static BitmapImage speakDisabledImage;
        private static BitmapImage speakOnImage;
        private static BitmapImage speakOnImageMouseOver;
        private static BitmapImage speakOnImageMouseDown;
        private static BitmapImage speakMutedImage;
        private static BitmapImage speakMutedImageMouseOver;
        private static BitmapImage speakMutedImageMouseDown;
        private static BitmapImage speakMutedImageON;
        private static BitmapImage arrowImage;
        #endregion

        #region Common Forwarding Image Properties
        /// <summary>
        /// Each of these fields is set once by LoadCommonForwardingImages, through the property
        /// named in its region.
        /// </summary>
        private static BitmapImage forwarding;
        private static BitmapImage forwarding_off;
        private static BitmapImage forwarding_voicemail;
        private static BitmapImage forwardingVoiceMailImageMouseDown;
        private static BitmapImage forwardingVoiceMailImageMouseOver;
        private static BitmapImage forwardingVoiceMailImageSelected;
        private static BitmapImage forwardingVoiceMailImageSelectedMouseOver;
        private static BitmapImage forwardingImageMouseOver;
        private static BitmapImage forwardingImageMouseDown;
        private static BitmapImage forwardingImageSelected;
        private static BitmapImage forwardingImageSelectedMouseOver;
        #endregion

        #region Common Video Image Properties
        private static BitmapImage disclaimerImage;
        /// <summary>
        /// The bigPhoneButtonImage and the two smallPhoneButton fields live in this block, but they
        /// are exposed with the settings panel properties and loaded by
        /// LoadCommonSettingsPanelImages.
        /// </summary>
        private static BitmapImage bigPhoneButtonImage;
        private static BitmapImage smallPhoneButtonImage;
        private static BitmapImage smallPhoneButtonMouseoverImage;
        private static BitmapImage noCameraImage;
        private static BitmapImage videoActiveImage;
        private static BitmapImage videoActiveImageMouseOver;
        private static BitmapImage videoActiveImageMouseDown;
        private static BitmapImage videoInactiveImage;
        private static BitmapImage videoMuteImage;
        private static BitmapImage videoMuteImageMouseOver;
        private static BitmapImage videoMuteImageMouseDown;
        private static BitmapImage videoMuteImageON;
        private static BitmapImage videoCloseImage;
        private static BitmapImage videoCloseImageMouseOver;
        private static BitmapImage videoCloseImageMouseDown;
        private static BitmapImage videoPausedImage;
        private static BitmapImage chevronImage;
        private static BitmapImage chevronAltImage;
        private static BitmapImage chevronAltBlackImage;
        private static BitmapImage chevronImageMouseOver;
        private static BitmapImage chevronImageMouseDown;
        private static BitmapImage chevronGreenImage;
        private static BitmapImage chevronGreenImageMouseOver;
        private static BitmapImage chevronGreenImageMouseDown;
        private static BitmapImage videoWarningImage;
        private static BitmapImage videoInformationImage;
        private static BitmapImage escalateToVideoImage;
        private static BitmapImage escalateToVideoImageMouseOver;
        private static BitmapImage escalateToVideoImageMouseDown;
        private static BitmapImage videoMaybeImage;
        private static BitmapImage videoMaybeImageMouseOver;
        private static BitmapImage videoMaybeImageMouseDown;
        #endregion

        #region Alternative Contact Card Image Properties
        /// <summary>
        /// The two theme fields are declared here, while their properties sit in the settings
        /// region. Both are filled by LoadAlternativeGeneralImages.
        /// </summary>
        private static BitmapImage galdeviaDefaultThemeImage;
        private static BitmapImage galdeviaLiteThemeImage;
        private static BitmapImage aSeparator;
        private static BitmapImage homeImage;
        private static BitmapImage workImage;
        private static BitmapImage mobileImage;
        private static BitmapImage otherImage;
        #endregion

        /// <summary>
        /// Runs the seven group loaders in order. No two loaders assign the same property, so
        /// reordering them changes no value. A property is set only when its loader is reached,
        /// however: if CreateTargetBitmapImage throws, the later loaders never run and their
        /// properties keep their previous values, which are null on a first load.
        /// </summary>
        private void LoadImages()
        {
            // The dial pad, settings panel and forwarding loaders read the icons folder; the four
            // loaders after them read alticons.
            this.LoadCommonDialPadKeyImages();
            this.LoadCommonSettingsPanelImages();
            this.LoadCommonForwardingImages();
            this.LoadPhoneTypeImages();
            this.LoadAlternativeCallControlImages();
            this.LoadAlternativeGeneralImages();
            this.LoadAlternativeVideoImages();
        }

        /// <summary>
        /// Builds each URI as a relative pack URI: a leading slash, ProjectName, ";component/" and
        /// the path inside that assembly. With ProjectName set to LyncAddin, the first call becomes
        /// /LyncAddin;component/icons/galdevia.png, which WPF resolves as a resource compiled into
        /// the assembly with that short name. Besides the settings and phone mode images, this
        /// method also fills DisclaimerImage, VideoWarningImage and the three phone button images.
        /// </summary>
        private void LoadCommonSettingsPanelImages()
        {
            // UriKind.Relative is required because the string starts with a slash and has no
            // scheme; WPF resolves it against the application's pack base.
            this.GaldeviaLogImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/galdevia.png", UriKind.Relative));
            this.SettingsImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/settings.png", UriKind.Relative));
            this.SettingsImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsMD.png", UriKind.Relative));
            this.SettingsImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsMO.png", UriKind.Relative));
            this.SettingsImageSelected = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsSEL.png", UriKind.Relative));
            this.SettingsImageSelectedMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsSELMO.png", UriKind.Relative));
            this.DeskPhoneImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphone.png", UriKind.Relative));
            this.DeskPhoneImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMO.png", UriKind.Relative));
            this.DeskPhoneImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMD.png", UriKind.Relative));
            this.DeskPhoneImageSelected = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneSEL.png", UriKind.Relative));
            this.DeskPhoneImageSelectedMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneSELMO.png", UriKind.Relative));
            this.UseComputerImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputer.png", UriKind.Relative));
            this.UseComputerImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerMO.png", UriKind.Relative));
            this.UseComputerImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerMD.png", UriKind.Relative));
            this.UseComputerImageSelected = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerSEL.png", UriKind.Relative));
            this.UseComputerImageSelectedMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerSELMO.png", UriKind.Relative));
            // The telecommuter images reuse the three deskphone files. CreateTargetBitmapImage is
            // called again for each, so these are new objects, not references to the DeskPhone
            // images.
            this.UseTelecommuterImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphone.png", UriKind.Relative));
            this.UseTelecommuterImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMO.png", UriKind.Relative));
            this.UseTelecommuterImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMD.png", UriKind.Relative));
            this.ContactCardConfImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/conf.png", UriKind.Relative));
            // DisclaimerImage and VideoWarningImage name the same file apart from the case of the
            // extension, and each call still yields its own BitmapImage.
            this.DisclaimerImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoWarning.png", UriKind.Relative));
            this.VideoWarningImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoWarning.PNG", UriKind.Relative));
            // The big phone button loads toastAccept.PNG from icons, which is a different file
            // from the alticons/Accept.png used for ToastAcceptImage.
            this.BigPhoneButtonImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/toastAccept.PNG", UriKind.Relative));
            this.SmallPhoneButtonImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/SmallPhoneIcon.PNG", UriKind.Relative));
            this.SmallPhoneButtonMouseoverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/SmallPhoneMouseOverIcon.PNG", UriKind.Relative));
        }

        /// <summary>
        /// Fills all eleven forwarding properties from the icons folder. The plain forwarding files
        /// use MO, MD, SEL and SELMO suffixes, the off state uses forwarding_off.png, and the
        /// voicemail files use hyphenated -MD, -MO, -ON and -ONMD suffixes.
        /// </summary>
        private void LoadCommonForwardingImages()
        {
            this.ForwardingImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding.png", UriKind.Relative));
            this.ForwardingImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingMO.png", UriKind.Relative));
            this.ForwardingImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingMD.png", UriKind.Relative));
            this.ForwardingImageSelected = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingSEL.png", UriKind.Relative));
            this.ForwardingImageSelectedMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingSELMO.png", UriKind.Relative));
            this.ForwardingOffImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_off.png", UriKind.Relative));
            this.ForwardingVoiceMailImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail.png", UriKind.Relative));
            this.ForwardingVoiceMailImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-MD.png", UriKind.Relative));
            this.ForwardingVoiceMailImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-MO.png", UriKind.Relative));
            this.ForwardingVoiceMailImageSelected = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-ON.png", UriKind.Relative));
            this.ForwardingVoiceMailImageSelectedMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-ONMD.png", UriKind.Relative));
        }

        /// <summary>
        /// Loads the close button and three faces (idle, _pressed, _rollover) for each of the
        /// twelve keys from the icons folder. Every key file is named B plus the key: digits as
        /// themselves, and the star and sharp keys as star and sharp.
        /// </summary>
        private void LoadCommonDialPadKeyImages()
        {
            this.DialPadKeyCloseImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/CloseDialPad.png", UriKind.Relative));

            // Idle faces; for example, key 5 loads icons/B5.png.
            this.DialPadKey0Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B0.png", UriKind.Relative));
            this.DialPadKey1Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B1.png", UriKind.Relative));
            this.DialPadKey2Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B2.png", UriKind.Relative));
            this.DialPadKey3Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B3.png", UriKind.Relative));
            this.DialPadKey4Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B4.png", UriKind.Relative));
            this.DialPadKey5Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B5.png", UriKind.Relative));
            this.DialPadKey6Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B6.png", UriKind.Relative));
            this.DialPadKey7Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B7.png", UriKind.Relative));
            this.DialPadKey8Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B8.png", UriKind.Relative));
            this.DialPadKey9Image = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B9.png", UriKind.Relative));
            this.DialPadKeyStarImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/Bstar.png", UriKind.Relative));
            this.DialPadKeySharpImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/Bsharp.png", UriKind.Relative));

            // Pressed faces add _pressed before the extension, e.g. B5_pressed.png.
            this.DialPadKey0PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B0_pressed.png", UriKind.Relative));
            this.DialPadKey1PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B1_pressed.png", UriKind.Relative));
            this.DialPadKey2PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B2_pressed.png", UriKind.Relative));
            this.DialPadKey3PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B3_pressed.png", UriKind.Relative));
            this.DialPadKey4PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B4_pressed.png", UriKind.Relative));
            this.DialPadKey5PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B5_pressed.png", UriKind.Relative));
            this.DialPadKey6PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B6_pressed.png", UriKind.Relative));
            this.DialPadKey7PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B7_pressed.png", UriKind.Relative));
            this.DialPadKey8PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B8_pressed.png", UriKind.Relative));
            this.DialPadKey9PressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B9_pressed.png", UriKind.Relative));
            this.DialPadKeyStarPressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/Bstar_pressed.png", UriKind.Relative));
            this.DialPadKeySharpPressImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/Bsharp_pressed.png", UriKind.Relative));

            // Rollover faces for keys 1 to 9. Key 0, star and sharp follow after the gap, and each
            // property is still assigned exactly once.
            this.DialPadKey1RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B1_rollover.png", UriKind.Relative));
            this.DialPadKey2RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B2_rollover.png", UriKind.Relative));
            this.DialPadKey3RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B3_rollover.png", UriKind.Relative));
            this.DialPadKey4RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B4_rollover.png", UriKind.Relative));
            this.DialPadKey5RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B5_rollover.png", UriKind.Relative));
            this.DialPadKey6RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B6_rollover.png", UriKind.Relative));
            this.DialPadKey7RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B7_rollover.png", UriKind.Relative));
            this.DialPadKey8RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B8_rollover.png", UriKind.Relative));
            this.DialPadKey9RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B9_rollover.png", UriKind.Relative));

            this.DialPadKey0RolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/B0_rollover.png", UriKind.Relative));
            this.DialPadKeyStarRolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/Bstar_rollover.png", UriKind.Relative));
            this.DialPadKeySharpRolloverImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/icons/Bsharp_rollover.png", UriKind.Relative));
        }

        /// <summary>
        /// Fills the call control properties and the end call images from alticons. Several idle
        /// files carry a digit (holdcall1.png, endcall2.png, makecall1.png) that their MO and MD
        /// siblings lack, so the file for a state cannot be derived from the idle name alone.
        /// </summary>
        private void LoadAlternativeCallControlImages()
        {
            this.DialPadImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/dialpad.png", UriKind.Relative));
            this.DialPadImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/dialpadMO.png", UriKind.Relative));
            this.DialPadImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/dialpadMD.png", UriKind.Relative));
            this.DialPadImageSelected = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/dialpadSel.png", UriKind.Relative));
            this.ConferenceImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/conference.png", UriKind.Relative));
            this.ConferenceImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/conferenceMO.png", UriKind.Relative));
            this.ConferenceImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/conferenceMD.png", UriKind.Relative));
            this.TransferCallImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/transfercall.png", UriKind.Relative));
            this.TransferCallImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/transfercallMO.png", UriKind.Relative));
            this.TransferCallImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/transfercallMD.png", UriKind.Relative));
            this.HoldCallImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/holdcall1.png", UriKind.Relative));
            this.HoldCallImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/holdcallMO.png", UriKind.Relative));
            this.HoldCallImageON = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/holdcallON.png", UriKind.Relative));
            this.UnmuteImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/Unmute.png", UriKind.Relative));
            this.UnmuteImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/UnmuteMO.png", UriKind.Relative));
            this.UnmuteImageON = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/UnmuteON.png", UriKind.Relative));
            this.MuteImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/Mute.png", UriKind.Relative));
            this.MuteImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/MuteMO.png", UriKind.Relative));
            this.SpeakDisabledImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speaker_disabled.png", UriKind.Relative));
            this.SpeakOnImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakeron.png", UriKind.Relative));
            this.SpeakOnImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakeronMO.png", UriKind.Relative));
            this.SpeakOnImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakeronMD.png", UriKind.Relative));
            this.SpeakMutedImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakermuted.png", UriKind.Relative));
            this.SpeakMutedImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakermutedMO.png", UriKind.Relative));
            this.SpeakMutedImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakermutedMD.png", UriKind.Relative));
            this.SpeakMutedImageON = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/speakermutedON.png", UriKind.Relative));
            // End call images are declared with the dial pad properties but are loaded here, with
            // the call controls.
            this.EndCallImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/endcall2.png", UriKind.Relative));
            this.EndCallImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/endcallMO.png", UriKind.Relative));
            this.EndCallImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/endcallMD.png", UriKind.Relative));
            // The toast images come from alticons. The file icons/toastAccept.PNG is loaded
            // separately as BigPhoneButtonImage.
            this.ToastAcceptImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/Accept.png", UriKind.Relative));
            this.ToastDeclineImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/Decline.png", UriKind.Relative));
            this.ToastBkgImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/ToastBkg.png", UriKind.Relative));
            this.VerticalBarImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/VerticalBar.png", UriKind.Relative));
            this.MakeCallImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/makecall1.png", UriKind.Relative));
            this.MakeCallImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/MakecallMO.png", UriKind.Relative));
            this.MakeCallImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/MakecallMD.png", UriKind.Relative));
            this.ArrowImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/arrow.png", UriKind.Relative));
        }

        /// <summary>
        /// Fills the video control properties from alticons. DisclaimerImage and VideoWarningImage
        /// are set by the settings panel loader and the chevrons by the general loader, so none of
        /// them appears here.
        /// </summary>
        private void LoadAlternativeVideoImages()
        {
            this.NoCameraImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoNoCamera.PNG", UriKind.Relative));
            this.VideoMaybeImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/VideoMaybe-Idle.png", UriKind.Relative));
            this.VideoMaybeImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/VideoMaybe-MO.png", UriKind.Relative));
            this.VideoMaybeImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/VideoMaybe-MD.png", UriKind.Relative));
            this.VideoCloseImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoClose.png", UriKind.Relative));
            this.VideoCloseImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoCloseMO.png", UriKind.Relative));
            this.VideoCloseImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoCloseMD.png", UriKind.Relative));
            this.VideoActiveImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoActive.PNG", UriKind.Relative));
            this.VideoActiveImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoActiveMO.PNG", UriKind.Relative));
            this.VideoActiveImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoActiveMD.PNG", UriKind.Relative));
            // The inactive video state loads videoPending.PNG.
            this.VideoInactiveImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoPending.PNG", UriKind.Relative));
            // The VideoMute properties load the videoPause files, while VideoPausedImage further
            // down loads a separate file, videoPaused.png.
            this.VideoMuteImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoPause.PNG", UriKind.Relative));
            this.VideoMuteImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoPauseMO.PNG", UriKind.Relative));
            this.VideoMuteImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoPauseMD.PNG", UriKind.Relative));
            this.VideoMuteImageON = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoPauseON.PNG", UriKind.Relative));
            this.VideoPausedImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/videoPaused.png", UriKind.Relative));
            this.VideoInformationImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/VideoInfo.PNG", UriKind.Relative));
            // The escalate to video images use MakeVideoCall files with -Idle, -MO and -MD
            // suffixes, matching the VideoMaybe naming above.
            this.EscalateToVideoImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/MakeVideoCall-Idle.png", UriKind.Relative));
            this.EscalateToVideoImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/MakeVideoCall-MO.png", UriKind.Relative));
            this.EscalateToVideoImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/MakeVideoCall-MD.png", UriKind.Relative));
        }

        /// <summary>
        /// Fills the theme, separator and chevron properties from alticons.
        /// GaldeviaDefaultThemeImage loads alttheme.png and GaldeviaLiteThemeImage loads
        /// classictheme.png.
        /// </summary>
        private void LoadAlternativeGeneralImages()
        {
            this.GaldeviaDefaultThemeImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/alttheme.png", UriKind.Relative));
            this.GaldeviaLiteThemeImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/classictheme.png", UriKind.Relative));
            this.ASeparator = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/ASeparator.png", UriKind.Relative));
            this.ChevronImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevron.png", UriKind.Relative));
            this.ChevronImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronMO.png", UriKind.Relative));
            this.ChevronImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronMD.png", UriKind.Relative));
            // The chevron comes in three looks: plain with MO and MD, Alt and AltBlack with no
            // hover states, and Green with MO and MD.
            this.ChevronAltImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronAlt.png", UriKind.Relative));
            this.ChevronAltBlackImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronAltBlack.png", UriKind.Relative));
            this.ChevronGreenImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronGreen.png", UriKind.Relative));
            this.ChevronGreenImageMouseOver = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronGreenMO.png", UriKind.Relative));
            this.ChevronGreenImageMouseDown = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/chevronGreenMD.png", UriKind.Relative));
        }

        /// <summary>
        /// Fills the four phone type properties from alticons. It is called fourth in LoadImages,
        /// before the call control images, although no loader reads what another sets.
        /// </summary>
        private void LoadPhoneTypeImages()
        {
            this.HomeImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/home.png", UriKind.Relative));
            this.WorkImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/work.png", UriKind.Relative));
            this.MobileImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/mobile.png", UriKind.Relative));
            this.OtherImage = CreateTargetBitmapImage(new Uri(@"/" + myConfigurationDataManager.ProjectName + ";component/alticons/other.png", UriKind.Relative));
        }

        /// <summary>
        /// Returns a BitmatImage object
        /// </summary>
        /// <param name="sURI"></param>
        /// <returns></returns>
        private BitmapImage CreateTargetBitmapImage(Uri sURI)
        {
            // A new object is built on every call, so two calls with the same URI return distinct
            // images that can be replaced separately.
            BitmapImage img = new BitmapImage();
            // Requests WPF's default cache mode explicitly before initialization begins.
            img.CacheOption = BitmapCacheOption.Default;
            // UriSource has to be set between BeginInit and EndInit; WPF rejects changes to it
            // once initialization has ended.
            img.BeginInit();
            img.UriSource = sURI;
            // EndInit starts loading from the pack URI. Nothing here catches an exception it
            // raises, so any exception propagates through the calling loader and LoadImages up to
            // Initialize.
            img.EndInit();

            // The image is returned unfrozen, so it stays bound to the thread that created it and
            // can still be changed by any code holding it.
            return img;
        }
    }
}
