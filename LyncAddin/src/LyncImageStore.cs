using System;
using System.Windows.Media.Imaging;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// Each image property reads and writes one private static field, so the property names are
    /// what callers see while the field and file names can differ, as with GaldeviaLogImage,
    /// SettingsImageSelected or ForwardingImage. Across the loaders, property suffixes map to file
    /// suffixes consistently: MouseOver to MO, MouseDown to MD, Selected to SEL and
    /// SelectedMouseOver to SELMO, with the exceptions noted at each group. The IManageable members
    /// report success without doing any work.
    /// </summary>
    public class LyncImageStore : IImageStore, IManageable
    {
        #region Private Fields

        /// <summary>
        /// Prefix put in front of the text this class passes to Logger. Initialize is its only user
        /// shown, producing the entry "LyncImageStore: Load all images files.".
        /// </summary>
        private const string LOGTAG = "LyncImageStore: ";
        /// <summary>
        /// Kept from construction; the only use shown is reading its ConfigurationDataManager once,
        /// in the constructor.
        /// </summary>
        private LyncBootstrapper myBootstrapper;
        /// <summary>
        /// Supplies ProjectName, which every load reads to name the assembly inside each pack URI.
        /// If this reference is null, the first load in Initialize throws NullReferenceException
        /// and nothing gets loaded.
        /// </summary>
        private IConfigurationDataManager myConfigurationDataManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Only captures references and loads nothing, so it is cheap to call. A null bootstrapper
        /// throws here. The bootstrapper's ConfigurationDataManager must already be set, because
        /// the constructor reads it immediately and not when the images load.
        /// </summary>
        public LyncImageStore(LyncBootstrapper bootstrapper)
        {
            myBootstrapper = bootstrapper;
            // The manager reference is taken now. If the bootstrapper later swaps in a different
            // manager object, this store keeps using the one it captured here.
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
        }

        /// <summary>
        /// Loads every image synchronously on the calling thread. Nothing here catches exceptions,
        /// so a failed load propagates out of Initialize. In that case images assigned before the
        /// failure hold new objects and later ones keep their previous values, which is null on a
        /// first call. The call can be repeated: each call creates fresh objects and overwrites the
        /// shared static fields, while code that took a reference earlier keeps the earlier object.
        /// CreateTargetBitmapImage does not freeze the bitmaps, so they belong to the thread that
        /// ran Initialize.
        /// </summary>
        public void Initialize()
        {
            // The log call comes before any load, so the entry is written even when a later load
            // throws.
            Logger.UpdateLogFile(LOGTAG + "Load all images files.");

            LoadImages();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// GaldeviaDefaultThemeImage is loaded from alttheme.png and GaldeviaLiteThemeImage from
        /// classictheme.png in LoadGeneralImages. When changing either theme image, follow the
        /// loader's file names rather than the property names.
        /// </summary>
        public BitmapImage GaldeviaDefaultThemeImage { get { return galdeviaDefaultThemeImage; } set { galdeviaDefaultThemeImage = value; } }
        public BitmapImage GaldeviaLiteThemeImage { get { return galdeviaLiteThemeImage; } set { galdeviaLiteThemeImage = value; } }

        /// <summary>
        /// Three end-call button states. The idle image comes from endcall2.png, while the other
        /// two come from endcallMO.png and endcallMD.png.
        /// </summary>
        public BitmapImage EndCallImage { get { return endCallImage; } set { endCallImage = value; } }

        public BitmapImage EndCallImageMouseOver { get { return endCallImageMouseOver; } set { endCallImageMouseOver = value; } }

        public BitmapImage EndCallImageMouseDown { get { return endCallImageMouseDown; } set { endCallImageMouseDown = value; } }

        /// <summary>
        /// Loaded from CloseDialPad.png. It has no hover or pressed variant.
        /// </summary>
        public BitmapImage DialPadKeyCloseImage { get { return dialPadKeyCloseImage; } set { dialPadKeyCloseImage = value; } }

        /// <summary>
        /// The twelve idle key faces: digits 0 to 9 plus star and sharp. Each comes from
        /// B&lt;key&gt;.png, for example DialPadKey7Image from B7.png and DialPadKeySharpImage from
        /// Bsharp.png.
        /// </summary>
        public BitmapImage DialPadKey0Image { get { return dialPadKey0Image; } set { dialPadKey0Image = value; } }
        public BitmapImage DialPadKey1Image { get { return dialPadKey1Image; } set { dialPadKey1Image = value; } }
        public BitmapImage DialPadKey2Image { get { return dialPadKey2Image; } set { dialPadKey2Image = value; } }
        public BitmapImage DialPadKey3Image { get { return dialPadKey3Image; } set { dialPadKey3Image = value; } }
        public BitmapImage DialPadKey4Image { get { return dialPadKey4Image; } set { dialPadKey4Image = value; } }
        public BitmapImage DialPadKey5Image { get { return dialPadKey5Image; } set { dialPadKey5Image = value; } }
        public BitmapImage DialPadKey6Image { get { return dialPadKey6Image; } set { dialPadKey6Image = value; } }
        public BitmapImage DialPadKey7Image { get { return dialPadKey7Image; } set { dialPadKey7Image = value; } }
        public BitmapImage DialPadKey8Image { get { return dialPadKey8Image; } set { dialPadKey8Image = value; } }
        public BitmapImage DialPadKey9Image { get { return dialPadKey9Image; } set { dialPadKey9Image = value; } }
        public BitmapImage DialPadKeyStarImage { get { return dialPadKeyStarImage; } set { dialPadKeyStarImage = value; } }
        public BitmapImage DialPadKeySharpImage { get { return dialPadKeySharpImage; } set { dialPadKeySharpImage = value; } }

        /// <summary>
        /// Pressed key faces for the same twelve keys, each loaded from B&lt;key&gt;_pressed.png.
        /// For example, DialPadKeyStarPressImage comes from Bstar_pressed.png.
        /// </summary>
        public BitmapImage DialPadKey0PressImage { get { return dialPadKey0PressImage; } set { dialPadKey0PressImage = value; } }
        public BitmapImage DialPadKey1PressImage { get { return dialPadKey1PressImage; } set { dialPadKey1PressImage = value; } }
        public BitmapImage DialPadKey2PressImage { get { return dialPadKey2PressImage; } set { dialPadKey2PressImage = value; } }
        public BitmapImage DialPadKey3PressImage { get { return dialPadKey3PressImage; } set { dialPadKey3PressImage = value; } }
        public BitmapImage DialPadKey4PressImage { get { return dialPadKey4PressImage; } set { dialPadKey4PressImage = value; } }
        public BitmapImage DialPadKey5PressImage { get { return dialPadKey5PressImage; } set { dialPadKey5PressImage = value; } }
        public BitmapImage DialPadKey6PressImage { get { return dialPadKey6PressImage; } set { dialPadKey6PressImage = value; } }
        public BitmapImage DialPadKey7PressImage { get { return dialPadKey7PressImage; } set { dialPadKey7PressImage = value; } }
        public BitmapImage DialPadKey8PressImage { get { return dialPadKey8PressImage; } set { dialPadKey8PressImage = value; } }
        public BitmapImage DialPadKey9PressImage { get { return dialPadKey9PressImage; } set { dialPadKey9PressImage = value; } }
        public BitmapImage DialPadKeyStarPressImage { get { return dialPadKeyStarPressImage; } set { dialPadKeyStarPressImage = value; } }
        public BitmapImage DialPadKeySharpPressImage { get { return dialPadKeySharpPressImage; } set { dialPadKeySharpPressImage = value; } }


        /// <summary>
        /// Rollover key faces, each loaded from B&lt;key&gt;_rollover.png. Adding a key means
        /// adding a property, a field and a load line in each of the three key groups, or the new
        /// key's image stays null.
        /// </summary>
        public BitmapImage DialPadKey0RolloverImage { get { return dialPadKey0RolloverImage; } set { dialPadKey0RolloverImage = value; } }
        public BitmapImage DialPadKey1RolloverImage { get { return dialPadKey1RolloverImage; } set { dialPadKey1RolloverImage = value; } }
        public BitmapImage DialPadKey2RolloverImage { get { return dialPadKey2RolloverImage; } set { dialPadKey2RolloverImage = value; } }
        public BitmapImage DialPadKey3RolloverImage { get { return dialPadKey3RolloverImage; } set { dialPadKey3RolloverImage = value; } }
        public BitmapImage DialPadKey4RolloverImage { get { return dialPadKey4RolloverImage; } set { dialPadKey4RolloverImage = value; } }
        public BitmapImage DialPadKey5RolloverImage { get { return dialPadKey5RolloverImage; } set { dialPadKey5RolloverImage = value; } }
        public BitmapImage DialPadKey6RolloverImage { get { return dialPadKey6RolloverImage; } set { dialPadKey6RolloverImage = value; } }
        public BitmapImage DialPadKey7RolloverImage { get { return dialPadKey7RolloverImage; } set { dialPadKey7RolloverImage = value; } }
        public BitmapImage DialPadKey8RolloverImage { get { return dialPadKey8RolloverImage; } set { dialPadKey8RolloverImage = value; } }
        public BitmapImage DialPadKey9RolloverImage { get { return dialPadKey9RolloverImage; } set { dialPadKey9RolloverImage = value; } }
        public BitmapImage DialPadKeyStarRolloverImage { get { return dialPadKeyStarRolloverImage; } set { dialPadKeyStarRolloverImage = value; } }
        public BitmapImage DialPadKeySharpRolloverImage { get { return dialPadKeySharpRolloverImage; } set { dialPadKeySharpRolloverImage = value; } }


        /// <summary>
        /// The property is named GaldeviaLogImage but backs galdeviaLogoImage. Callers bind to the
        /// property name.
        /// </summary>
        public BitmapImage GaldeviaLogImage { get { return galdeviaLogoImage; } set { galdeviaLogoImage = value; } }

        /// <summary>
        /// Loaded from toastAccept.PNG. The file name matches ToastAcceptImage's apart from the
        /// case of the extension, but the two properties hold separate BitmapImage objects, so
        /// replacing one through its setter does not affect the other.
        /// </summary>
        public BitmapImage BigPhoneButtonImage { get { return bigPhoneButtonImage; } set { bigPhoneButtonImage = value; } }

        /// <summary>
        /// The small phone button has only idle and mouse-over images, loaded from
        /// SmallPhoneIcon.PNG and SmallPhoneMouseOverIcon.PNG. It has no mouse-down state.
        /// </summary>
        public BitmapImage SmallPhoneButtonImage { get { return smallPhoneButtonImage; } set { smallPhoneButtonImage = value; } }

        public BitmapImage SmallPhoneButtonMouseoverImage { get { return smallPhoneButtonMouseoverImage; } set { smallPhoneButtonMouseoverImage = value; } }

        /// <summary>
        /// Five settings-button states. The two selected properties read the fields
        /// settingsImageSEL and settingsImageSELMO, loaded from settingsSEL.png and
        /// settingsSELMO.png.
        /// </summary>
        public BitmapImage SettingsImage { get { return settingsImage; } set { settingsImage = value; } }
        public BitmapImage SettingsImageMouseOver { get { return settingsImageMouseOver; } set { settingsImageMouseOver = value; } }
        public BitmapImage SettingsImageMouseDown { get { return settingsImageMouseDown; } set { settingsImageMouseDown = value; } }
        public BitmapImage SettingsImageSelected { get { return settingsImageSEL; } set { settingsImageSEL = value; } }
        public BitmapImage SettingsImageSelectedMouseOver { get { return settingsImageSELMO; } set { settingsImageSELMO = value; } }

        /// <summary>
        /// The same five-state layout as settings, loaded from the deskphone, deskphoneMO,
        /// deskphoneMD, deskphoneSEL and deskphoneSELMO files.
        /// </summary>
        public BitmapImage DeskPhoneImage { get { return deskPhoneImage; } set { deskPhoneImage = value; } }
        public BitmapImage DeskPhoneImageMouseOver { get { return deskPhoneImageMouseOver; } set { deskPhoneImageMouseOver = value; } }
        public BitmapImage DeskPhoneImageMouseDown { get { return deskPhoneImageMouseDown; } set { deskPhoneImageMouseDown = value; } }
        public BitmapImage DeskPhoneImageSelected { get { return deskPhoneImageSEL; } set { deskPhoneImageSEL = value; } }
        public BitmapImage DeskPhoneImageSelectedMouseOver { get { return deskPhoneImageSELMO; } set { deskPhoneImageSELMO = value; } }

        /// <summary>
        /// The first three of the five use-computer states. The two selected states are declared
        /// further down, but all five are loaded together in LoadImages from the useComputer files.
        /// </summary>
        public BitmapImage UseComputerImage { get { return useComputerImage; } set { useComputerImage = value; } }
        public BitmapImage UseComputerImageMouseOver { get { return useComputerImageMouseOver; } set { useComputerImageMouseOver = value; } }
        public BitmapImage UseComputerImageMouseDown { get { return useComputerImageMouseDown; } set { useComputerImageMouseDown = value; } }

        /// <summary>
        /// LoadImages fills these three from the same deskphone.png, deskphoneMO.png and
        /// deskphoneMD.png files as the desk-phone idle, mouse-over and mouse-down images, as
        /// separate objects. There are no selected variants for this button.
        /// </summary>
        public BitmapImage UseTelecommuterImage { get { return useTelecommuterImage; } set { useTelecommuterImage = value; } }
        public BitmapImage UseTelecommuterImageMouseDown { get { return useTelecommuterImageMouseDown; } set { useTelecommuterImageMouseDown = value; } }
        public BitmapImage UseTelecommuterImageMouseOver { get { return useTelecommuterImageMouseOver; } set { useTelecommuterImageMouseOver = value; } }

        /// <summary>
        /// The selected states for the use-computer button, loaded from useComputerSEL.png and
        /// useComputerSELMO.png.
        /// </summary>
        public BitmapImage UseComputerImageSelected { get { return useComputerImageSelected; } set { useComputerImageSelected = value; } }
        public BitmapImage UseComputerImageSelectedMouseOver { get { return useComputerImageSelectedMouseOver; } set { useComputerImageSelectedMouseOver = value; } }




        /// <summary>
        /// Loaded from conf.png, which is a different file from the one ConferenceImage uses
        /// (conference.png).
        /// </summary>
        public BitmapImage ContactCardConfImage { get { return contactCardConfImage; } set { contactCardConfImage = value; } }

        /// <summary>
        /// Four dial-pad button states. The selected image comes from dialpadSel.png, with "Sel"
        /// rather than the upper-case SEL used by the settings and desk-phone files.
        /// </summary>
        public BitmapImage DialPadImage { get { return dialPadImage; } set { dialPadImage = value; } }
        public BitmapImage DialPadImageMouseOver { get { return dialPadImageMouseOver; } set { dialPadImageMouseOver = value; } }
        public BitmapImage DialPadImageMouseDown { get { return dialPadImageMouseDown; } set { dialPadImageMouseDown = value; } }
        public BitmapImage DialPadImageSelected { get { return dialPadImageSelected; } set { dialPadImageSelected = value; } }

        /// <summary>
        /// The hold button has idle, mouse-over and ON images but no mouse-down image. The idle one
        /// is loaded from holdcall1.png.
        /// </summary>
        public BitmapImage HoldCallImage { get { return holdCallImage; } set { holdCallImage = value; } }
        public BitmapImage HoldCallImageMouseOver { get { return holdCallImageMouseOver; } set { holdCallImageMouseOver = value; } }
        public BitmapImage HoldCallImageON { get { return holdCallImageON; } set { holdCallImageON = value; } }

        /// <summary>
        /// The unmute images cover idle, mouse-over and ON. The mute images cover only idle and
        /// mouse-over, so there is no MuteImageON to pair with UnmuteImageON.
        /// </summary>
        public BitmapImage UnmuteImage { get { return unmuteImage; } set { unmuteImage = value; } }
        public BitmapImage MuteImage { get { return muteImage; } set { muteImage = value; } }
        public BitmapImage UnmuteImageMouseOver { get { return unmuteImageMouseOver; } set { unmuteImageMouseOver = value; } }
        public BitmapImage UnmuteImageON { get { return unmuteImageON; } set { unmuteImageON = value; } }
        public BitmapImage MuteImageMouseOver { get { return muteImageMouseOver; } set { muteImageMouseOver = value; } }

        /// <summary>
        /// Three conference-button states from conference.png, conferenceMO.png and
        /// conferenceMD.png.
        /// </summary>
        public BitmapImage ConferenceImage { get { return conferenceImage; } set { conferenceImage = value; } }
        public BitmapImage ConferenceImageMouseOver { get { return conferenceImageMouseOver; } set { conferenceImageMouseOver = value; } }
        public BitmapImage ConferenceImageMouseDown { get { return conferenceImageMouseDown; } set { conferenceImageMouseDown = value; } }

        /// <summary>
        /// Loaded from toastAccept.png, the same name BigPhoneButtonImage uses apart from extension
        /// case.
        /// </summary>
        public BitmapImage ToastAcceptImage { get { return toastAcceptImage; } set { toastAcceptImage = value; } }

        public BitmapImage VerticalBarImage { get { return verticalBarImage; } set { verticalBarImage = value; } }

        /// <summary>
        /// Three make-call states. The idle image comes from makecall1.png, while the hover and
        /// pressed images come from MakecallMO.png and MakecallMD.png.
        /// </summary>
        public BitmapImage MakeCallImage { get { return makeCallImage; } set { makeCallImage = value; } }
        public BitmapImage MakeCallImageMouseOver { get { return makeCallImageMouseOver; } set { makeCallImageMouseOver = value; } }
        public BitmapImage MakeCallImageMouseDown { get { return makeCallImageMouseDown; } set { makeCallImageMouseDown = value; } }

        /// <summary>
        /// Three transfer-call states from the transfercall files.
        /// </summary>
        public BitmapImage TransferCallImage { get { return transferCallImage; } set { transferCallImage = value; } }
        public BitmapImage TransferCallImageMouseOver { get { return transferCallImageMouseOver; } set { transferCallImageMouseOver = value; } }
        public BitmapImage TransferCallImageMouseDown { get { return transferCallImageMouseDown; } set { transferCallImageMouseDown = value; } }

        /// <summary>
        /// The properties say Speak but the files say speaker. The disabled image is a single
        /// state, "on" has three states, and "muted" has four, adding an ON image from
        /// speakermutedON.png.
        /// </summary>
        public BitmapImage SpeakDisabledImage { get { return speakDisabledImage; } set { speakDisabledImage = value; } }
        public BitmapImage SpeakOnImage { get { return speakOnImage; } set { speakOnImage = value; } }
        public BitmapImage SpeakOnImageMouseOver { get { return speakOnImageMouseOver; } set { speakOnImageMouseOver = value; } }
        public BitmapImage SpeakOnImageMouseDown { get { return speakOnImageMouseDown; } set { speakOnImageMouseDown = value; } }
        public BitmapImage SpeakMutedImage { get { return speakMutedImage; } set { speakMutedImage = value; } }
        public BitmapImage SpeakMutedImageMouseOver { get { return speakMutedImageMouseOver; } set { speakMutedImageMouseOver = value; } }
        public BitmapImage SpeakMutedImageMouseDown { get { return speakMutedImageMouseDown; } set { speakMutedImageMouseDown = value; } }
        public BitmapImage SpeakMutedImageON { get { return speakMutedImageON; } set { speakMutedImageON = value; } }

        public BitmapImage ArrowImage { get { return arrowImage; } set { arrowImage = value; } }

        /// <summary>
        /// ForwardingImage, ForwardingOffImage and ForwardingVoiceMailImage read fields named like
        /// their files: forwarding, forwarding_off and forwarding_voicemail. The voice-mail
        /// selected states come from files with -ON and -ONMD suffixes instead of SEL and SELMO.
        /// </summary>
        public BitmapImage ForwardingImage { get { return forwarding; } set { forwarding = value; } }
        public BitmapImage ForwardingOffImage { get { return forwarding_off; } set { forwarding_off = value; } }
        public BitmapImage ForwardingImageMouseOver { get { return forwardingImageMouseOver; } set { forwardingImageMouseOver = value; } }
        public BitmapImage ForwardingImageMouseDown { get { return forwardingImageMouseDown; } set { forwardingImageMouseDown = value; } }
        public BitmapImage ForwardingImageSelected { get { return forwardingImageSelected; } set { forwardingImageSelected = value; } }
        public BitmapImage ForwardingImageSelectedMouseOver { get { return forwardingImageSelectedMouseOver; } set { forwardingImageSelectedMouseOver = value; } }
        public BitmapImage ForwardingVoiceMailImage { get { return forwarding_voicemail; } set { forwarding_voicemail = value; } }
        public BitmapImage ForwardingVoiceMailImageMouseDown { get { return forwardingVoiceMailImageMouseDown; } set { forwardingVoiceMailImageMouseDown = value; } }
        public BitmapImage ForwardingVoiceMailImageMouseOver { get { return forwardingVoiceMailImageMouseOver; } set { forwardingVoiceMailImageMouseOver = value; } }
        public BitmapImage ForwardingVoiceMailImageSelected { get { return forwardingVoiceMailImageSelected; } set { forwardingVoiceMailImageSelected = value; } }
        public BitmapImage ForwardingVoiceMailImageSelectedMouseOver { get { return forwardingVoiceMailImageSelectedMouseOver; } set { forwardingVoiceMailImageSelectedMouseOver = value; } }

        /// <summary>
        /// Loaded in LoadCallControlImages from VideoWarning.png, the same name VideoWarningImage
        /// loads apart from extension case. The two are separate objects.
        /// </summary>
        public BitmapImage DisclaimerImage { get { return disclaimerImage; } set { disclaimerImage = value; } }

        /// <summary>
        /// Video images come from files whose names differ from the properties. VideoInactiveImage
        /// is videoPending.PNG, and the four VideoMute images are the videoPause files.
        /// VideoPausedImage is a separate file, videoPaused.png.
        /// </summary>
        public BitmapImage NoCameraImage { get { return noCameraImage; } set { noCameraImage = value; } }
        public BitmapImage VideoActiveImage { get { return videoActiveImage; } set { videoActiveImage = value; } }
        public BitmapImage VideoActiveImageMouseOver { get { return videoActiveImageMouseOver; } set { videoActiveImageMouseOver = value; } }
        public BitmapImage VideoActiveImageMouseDown { get { return videoActiveImageMouseDown; } set { videoActiveImageMouseDown = value; } }
        public BitmapImage VideoInactiveImage { get { return videoInactiveImage; } set { videoInactiveImage = value; } }
        public BitmapImage VideoMuteImage { get { return videoMuteImage; } set { videoMuteImage = value; } }
        public BitmapImage VideoMuteImageMouseOver { get { return videoMuteImageMouseOver; } set { videoMuteImageMouseOver = value; } }
        public BitmapImage VideoMuteImageMouseDown { get { return videoMuteImageMouseDown; } set { videoMuteImageMouseDown = value; } }
        public BitmapImage VideoMuteImageON { get { return videoMuteImageON; } set { videoMuteImageON = value; } }
        public BitmapImage VideoCloseImage { get { return videoCloseImage; } set { videoCloseImage = value; } }
        public BitmapImage VideoCloseImageMouseOver { get { return videoCloseImageMouseOver; } set { videoCloseImageMouseOver = value; } }
        public BitmapImage VideoCloseImageMouseDown { get { return videoCloseImageMouseDown; } set { videoCloseImageMouseDown = value; } }
        public BitmapImage VideoPausedImage { get { return videoPausedImage; } set { videoPausedImage = value; } }

        /// <summary>
        /// There are eight chevron images. The plain and green chevrons each have idle, mouse-over
        /// and mouse-down states, while the Alt and AltBlack chevrons have a single image each.
        /// </summary>
        public BitmapImage ChevronImage { get { return chevronImage; } set { chevronImage = value; } }
        public BitmapImage ChevronAltImage { get { return chevronAltImage; } set { chevronAltImage = value; } }
        public BitmapImage ChevronAltBlackImage { get { return chevronAltBlackImage; } set { chevronAltBlackImage = value; } }
        public BitmapImage ChevronImageMouseOver { get { return chevronImageMouseOver; } set { chevronImageMouseOver = value; } }
        public BitmapImage ChevronImageMouseDown { get { return chevronImageMouseDown; } set { chevronImageMouseDown = value; } }
        public BitmapImage ChevronGreenImage { get { return chevronGreenImage; } set { chevronGreenImage = value; } }
        public BitmapImage ChevronGreenImageMouseOver { get { return chevronGreenImageMouseOver; } set { chevronGreenImageMouseOver = value; } }
        public BitmapImage ChevronGreenImageMouseDown { get { return chevronGreenImageMouseDown; } set { chevronGreenImageMouseDown = value; } }

        /// <summary>
        /// Single-state warning and information images from VideoWarning.PNG and VideoInfo.PNG.
        /// </summary>
        public BitmapImage VideoWarningImage { get { return videoWarningImage; } set { videoWarningImage = value; } }
        public BitmapImage VideoInformationImage { get { return videoInformationImage; } set { videoInformationImage = value; } }

        /// <summary>
        /// Loaded from the MakeVideoCall-Idle, -MO and -MD files, which use a hyphenated suffix
        /// style.
        /// </summary>
        public BitmapImage EscalateToVideoImage { get { return escalateToVideoImage; } set { escalateToVideoImage = value; } }
        public BitmapImage EscalateToVideoImageMouseOver { get { return escalateToVideoImageMouseOver; } set { escalateToVideoImageMouseOver = value; } }
        public BitmapImage EscalateToVideoImageMouseDown { get { return escalateToVideoImageMouseDown; } set { escalateToVideoImageMouseDown = value; } }

        /// <summary>
        /// Three states from the VideoMaybe-Idle, -MO and -MD files, in the same hyphenated style.
        /// </summary>
        public BitmapImage VideoMaybeImage { get { return videoMaybeImage; } set { videoMaybeImage = value; } }
        public BitmapImage VideoMaybeImageMouseOver { get { return videoMaybeImageMouseOver; } set { videoMaybeImageMouseOver = value; } }
        public BitmapImage VideoMaybeImageMouseDown { get { return videoMaybeImageMouseDown; } set { videoMaybeImageMouseDown = value; } }



        /// <summary>
        /// Loaded from ASeparator.png in LoadGeneralImages.
        /// </summary>
        public BitmapImage ASeparator { get { return aSeparator; } set { aSeparator = value; } }
        
        /// <summary>
        /// Four phone-type images filled by LoadPhoneTypeImages from home.png, work.png, mobile.png
        /// and other.png.
        /// </summary>
        public BitmapImage HomeImage { get { return homeImage; } set { homeImage = value; } }
        public BitmapImage WorkImage { get { return workImage; } set { workImage = value; } }
        public BitmapImage MobileImage { get { return mobileImage; } set { mobileImage = value; } }
        public BitmapImage OtherImage { get { return otherImage; } set { otherImage = value; } }

        /// <summary>
        /// This property has no backing field. The getter returns null on every call, and the
        /// setter discards whatever it is given. No loader assigns it, so callers receive null even
        /// after Initialize and must handle a missing image.
        /// </summary>
        public BitmapImage RetrieveCallImage { get { return null; } set { } }
        


        #endregion 

        #region IManageableActions

        /// <summary>
        /// Returns true and changes nothing. Loaded images stay as they are whether or not the
        /// store has been enabled.
        /// </summary>
        public bool Enable()
        {
            return true;
        }

        /// <summary>
        /// Returns true without releasing anything. The static images remain loaded and reachable
        /// through every instance after Disable.
        /// </summary>
        public bool Disable()
        {
            return true;
        }
        #endregion


        #region Private Fields

        /// <summary>
        /// These backing fields are static, so one set of images is shared by every LyncImageStore
        /// instance. They start as null, and because no field initializers exist, they stay null
        /// until a loader or a setter assigns them.
        /// </summary>
        private static BitmapImage endCallImage;
        private static BitmapImage endCallImageMouseOver;
        private static BitmapImage endCallImageMouseDown;
       
        /// <summary>
        /// Backs DialPadKeyCloseImage.
        /// </summary>
        private static BitmapImage dialPadKeyCloseImage;

        /// <summary>
        /// Idle key faces. The pressed and rollover groups below follow the same key order: 0 to 9,
        /// then star, then sharp.
        /// </summary>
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


        /// <summary>
        /// Backing fields for the pressed key faces, filled from the _pressed files.
        /// </summary>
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


        /// <summary>
        /// Backing fields for the rollover key faces, filled from the _rollover files.
        /// </summary>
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


        /// <summary>
        /// Backs GaldeviaLogImage and is loaded from galdevia.png at the start of LoadImages' own
        /// list.
        /// </summary>
        private static BitmapImage galdeviaLogoImage;
        

        private static BitmapImage settingsImage;
        private static BitmapImage settingsImageMouseOver;
        private static BitmapImage settingsImageMouseDown;
        /// <summary>
        /// Field names shorten the selected states to SEL and SELMO, matching the file names rather
        /// than the property names SettingsImageSelected and SettingsImageSelectedMouseOver.
        /// </summary>
        private static BitmapImage settingsImageSEL;
        private static BitmapImage settingsImageSELMO;

        private static BitmapImage deskPhoneImage;
        private static BitmapImage deskPhoneImageMouseOver;
        private static BitmapImage deskPhoneImageMouseDown;
        /// <summary>
        /// These follow the same SEL and SELMO shortening and back DeskPhoneImageSelected and
        /// DeskPhoneImageSelectedMouseOver.
        /// </summary>
        private static BitmapImage deskPhoneImageSEL;
        private static BitmapImage deskPhoneImageSELMO;

        private static BitmapImage useComputerImage;
        private static BitmapImage useComputerImageMouseOver;
        private static BitmapImage useComputerImageMouseDown;
        private static BitmapImage useComputerImageSelected;
        private static BitmapImage useComputerImageSelectedMouseOver;


        /// <summary>
        /// Only three fields exist for the telecommuter button, so it has no selected state to
        /// store.
        /// </summary>
        private static BitmapImage useTelecommuterImage;
        private static BitmapImage useTelecommuterImageMouseOver;
        private static BitmapImage useTelecommuterImageMouseDown;


        private static BitmapImage contactCardConfImage;
     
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

        /// <summary>
        /// The first three fields carry file-style names with underscores and back ForwardingImage,
        /// ForwardingOffImage and ForwardingVoiceMailImage. The rest follow the property names.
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

        private static BitmapImage disclaimerImage;

        /// <summary>
        /// Phone-button fields. They are grouped here, though their properties sit between
        /// GaldeviaLogImage and SettingsImage.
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

        /// <summary>
        /// The theme-image fields are declared near the end, although their properties come first
        /// in the property list.
        /// </summary>
        private static BitmapImage galdeviaDefaultThemeImage;
        private static BitmapImage galdeviaLiteThemeImage;

        private static BitmapImage aSeparator;

        
        /// <summary>
        /// Backing fields for the four phone-type images.
        /// </summary>
        private static BitmapImage homeImage;
        private static BitmapImage workImage;
        private static BitmapImage mobileImage;
        private static BitmapImage otherImage;
        

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs the six group loaders and then loads the remaining icons directly. Each property is
        /// assigned exactly once across all loaders, so the call order does not change the final
        /// images. The order only decides which images are already set if a load throws partway
        /// through. One call creates 143 BitmapImage objects.
        /// </summary>
        private void LoadImages()
        {
            LoadDialPadKeyImages();
            LoadCallControlImages();
            LoadVideoImages();
            LoadForwardingImages();
            LoadGeneralImages();
            LoadPhoneTypeImages();
            
            // The URI is built by concatenation. If ProjectName returned LyncAddin, this would
            // give "/LyncAddin;component/icons/galdevia.png". As a relative pack URI, that names
            // the resource icons/galdevia.png inside the referenced assembly LyncAddin.
            GaldeviaLogImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/galdevia.png", UriKind.Relative));
            
            SettingsImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/settings.png", UriKind.Relative));
            SettingsImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsMD.png", UriKind.Relative));
            SettingsImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsMO.png", UriKind.Relative));
            SettingsImageSelected = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsSEL.png", UriKind.Relative));
            SettingsImageSelectedMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/settingsSELMO.png", UriKind.Relative));

            DeskPhoneImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphone.png", UriKind.Relative));
            DeskPhoneImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMO.png", UriKind.Relative));
            DeskPhoneImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMD.png", UriKind.Relative));
            DeskPhoneImageSelected = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneSEL.png", UriKind.Relative));
            DeskPhoneImageSelectedMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneSELMO.png", UriKind.Relative));
           
            UseComputerImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputer.png", UriKind.Relative));
            UseComputerImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerMO.png", UriKind.Relative));
            UseComputerImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerMD.png", UriKind.Relative));
            UseComputerImageSelected = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerSEL.png", UriKind.Relative));
            UseComputerImageSelectedMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/useComputerSELMO.png", UriKind.Relative));

            // The telecommuter button reuses the desk-phone image files. Changing deskphone*.png
            // therefore changes both buttons, while replacing one property through its setter
            // leaves the other untouched.
            UseTelecommuterImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphone.png", UriKind.Relative));
            UseTelecommuterImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMO.png", UriKind.Relative));
            UseTelecommuterImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/deskphoneMD.png", UriKind.Relative));
       
            ContactCardConfImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/conf.png", UriKind.Relative));
            
            DialPadImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/dialpad.png", UriKind.Relative));
            DialPadImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/dialpadMO.png", UriKind.Relative));
            DialPadImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/dialpadMD.png", UriKind.Relative));
            DialPadImageSelected = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/dialpadSel.png", UriKind.Relative));

            // BigPhoneButtonImage uses the toastAccept file with an upper-case extension.
            // ToastAcceptImage loads the lower-case form in LoadCallControlImages.
            BigPhoneButtonImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/toastAccept.PNG", UriKind.Relative));
            SmallPhoneButtonImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/SmallPhoneIcon.PNG", UriKind.Relative));
            SmallPhoneButtonMouseoverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/SmallPhoneMouseOverIcon.PNG", UriKind.Relative));
        }
        /// <summary>
        /// Fills the in-call buttons: end, hold, mute and unmute, conference, make and transfer
        /// call, speaker, and the toast, bar and arrow images. It also fills DisclaimerImage. It
        /// loads 32 images in a fixed order, and each depends only on its own file.
        /// </summary>
        private void LoadCallControlImages()
        {
            EndCallImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/endcall2.png", UriKind.Relative));
            EndCallImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/endcallMO.png", UriKind.Relative));
            EndCallImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/endcallMD.png", UriKind.Relative));

            HoldCallImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/holdcall1.png", UriKind.Relative));
            HoldCallImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/holdcallMO.png", UriKind.Relative));
            HoldCallImageON = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/holdcallON.png", UriKind.Relative));

            UnmuteImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Unmute.png", UriKind.Relative));
            UnmuteImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/UnmuteMO.png", UriKind.Relative));
            UnmuteImageON = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/UnmuteON.png", UriKind.Relative));

            MuteImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Mute.png", UriKind.Relative));
            MuteImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/MuteMO.png", UriKind.Relative));
            
            ConferenceImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/conference.png", UriKind.Relative));
            ConferenceImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/conferenceMO.png", UriKind.Relative));
            ConferenceImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/conferenceMD.png", UriKind.Relative));
                        
            ToastAcceptImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/toastAccept.png", UriKind.Relative));
            
            VerticalBarImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VerticalBar.png", UriKind.Relative));
            
            MakeCallImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/makecall1.png", UriKind.Relative));
            MakeCallImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/MakecallMO.png", UriKind.Relative));
            MakeCallImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/MakecallMD.png", UriKind.Relative));

            TransferCallImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/transfercall.png", UriKind.Relative));
            TransferCallImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/transfercallMO.png", UriKind.Relative));
            TransferCallImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/transfercallMD.png", UriKind.Relative));
            
            SpeakDisabledImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speaker_disabled.png", UriKind.Relative));
            SpeakOnImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakeron.png", UriKind.Relative));
            SpeakOnImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakeronMO.png", UriKind.Relative));
            SpeakOnImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakeronMD.png", UriKind.Relative));
            SpeakMutedImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakermuted.png", UriKind.Relative));
            SpeakMutedImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakermutedMO.png", UriKind.Relative));
            SpeakMutedImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakermutedMD.png", UriKind.Relative));
            SpeakMutedImageON = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/speakermutedON.png", UriKind.Relative));
            ArrowImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/arrow.png", UriKind.Relative));

            // The disclaimer is loaded from the video warning icon, so it shows the same picture
            // as VideoWarningImage.
            DisclaimerImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoWarning.png", UriKind.Relative));       
        }
        /// <summary>
        /// Fills the two theme images, the separator and the eight chevron images, 11 in all.
        /// </summary>
        private void LoadGeneralImages()
        {
            // The file-to-property pairing crosses the names here: the Default theme gets
            // alttheme.png and the Lite theme gets classictheme.png.
            GaldeviaDefaultThemeImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/alttheme.png", UriKind.Relative));
            GaldeviaLiteThemeImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/classictheme.png", UriKind.Relative));
            
            ASeparator = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/ASeparator.png", UriKind.Relative));
            
            ChevronImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevron.png", UriKind.Relative));
            ChevronImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronMO.png", UriKind.Relative));
            ChevronImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronMD.png", UriKind.Relative));
            ChevronAltImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronAlt.png", UriKind.Relative));
            ChevronAltBlackImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronAltBlack.png", UriKind.Relative));
            ChevronGreenImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronGreen.png", UriKind.Relative));
            ChevronGreenImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronGreenMO.png", UriKind.Relative));
            ChevronGreenImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/chevronGreenMD.png", UriKind.Relative));

        }
        /// <summary>
        /// Fills the 11 forwarding images: five for the main forwarding button, the off image and
        /// five for forwarding to voice mail.
        /// </summary>
        private void LoadForwardingImages()
        {
            ForwardingImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding.png", UriKind.Relative));
            ForwardingImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingMO.png", UriKind.Relative));
            ForwardingImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingMD.png", UriKind.Relative));
            ForwardingImageSelected = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingSEL.png", UriKind.Relative));
            ForwardingImageSelectedMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwardingSELMO.png", UriKind.Relative));
            ForwardingOffImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_off.png", UriKind.Relative));
            ForwardingVoiceMailImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail.png", UriKind.Relative));
            ForwardingVoiceMailImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-MD.png", UriKind.Relative));
            ForwardingVoiceMailImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-MO.png", UriKind.Relative));
            // The voice-mail "selected" images come from -ON files, and the selected mouse-over
            // image comes from the -ONMD file.
            ForwardingVoiceMailImageSelected = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-ON.png", UriKind.Relative));
            ForwardingVoiceMailImageSelectedMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/forwarding_voicemail-ONMD.png", UriKind.Relative));
        }
        /// <summary>
        /// Fills the 21 video images. Extensions are mixed: most files here end in .PNG, while
        /// videoClose*, videoPaused and the hyphenated MakeVideoCall and VideoMaybe files end in
        /// .png. A new entry must use the exact name the resource was built under.
        /// </summary>
        private void LoadVideoImages()
        {
            NoCameraImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoNoCamera.PNG", UriKind.Relative));
            VideoActiveImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoActive.PNG", UriKind.Relative));
            VideoActiveImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoActiveMO.PNG", UriKind.Relative));
            VideoActiveImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoActiveMD.PNG", UriKind.Relative));
            // The inactive state is drawn from videoPending.PNG.
            VideoInactiveImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoPending.PNG", UriKind.Relative));
            VideoMuteImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoPause.PNG", UriKind.Relative));
            VideoMuteImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoPauseMO.PNG", UriKind.Relative));
            VideoMuteImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoPauseMD.PNG", UriKind.Relative));
            VideoMuteImageON = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoPauseON.PNG", UriKind.Relative));
            VideoCloseImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoClose.png", UriKind.Relative));
            VideoCloseImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoCloseMO.png", UriKind.Relative));
            VideoCloseImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoCloseMD.png", UriKind.Relative));
            // VideoPausedImage loads videoPaused.png, a different file from videoPause.PNG used by
            // VideoMuteImage.
            VideoPausedImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/videoPaused.png", UriKind.Relative));

            VideoWarningImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoWarning.PNG", UriKind.Relative));
            VideoInformationImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoInfo.PNG", UriKind.Relative));

            EscalateToVideoImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/MakeVideoCall-Idle.png", UriKind.Relative));
            EscalateToVideoImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/MakeVideoCall-MO.png", UriKind.Relative));
            EscalateToVideoImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/MakeVideoCall-MD.png", UriKind.Relative));
            
            VideoMaybeImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoMaybe-Idle.png", UriKind.Relative));
            VideoMaybeImageMouseOver = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoMaybe-MO.png", UriKind.Relative));
            VideoMaybeImageMouseDown = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/VideoMaybe-MD.png", UriKind.Relative));
        }
        /// <summary>
        /// Fills the close image and 36 key images: idle, pressed and rollover faces for each of
        /// the twelve keys, 37 loads in all.
        /// </summary>
        private void LoadDialPadKeyImages()
        {
            DialPadKeyCloseImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/CloseDialPad.png", UriKind.Relative));
        
            DialPadKey0Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B0.png", UriKind.Relative));
            DialPadKey1Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B1.png", UriKind.Relative));
            DialPadKey2Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B2.png", UriKind.Relative));
            DialPadKey3Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B3.png", UriKind.Relative));
            DialPadKey4Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B4.png", UriKind.Relative));
            DialPadKey5Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B5.png", UriKind.Relative));
            DialPadKey6Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B6.png", UriKind.Relative));
            DialPadKey7Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B7.png", UriKind.Relative));
            DialPadKey8Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B8.png", UriKind.Relative));
            DialPadKey9Image = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B9.png", UriKind.Relative));
            DialPadKeyStarImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Bstar.png", UriKind.Relative));
            DialPadKeySharpImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Bsharp.png", UriKind.Relative));

            DialPadKey0PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B0_pressed.png", UriKind.Relative));
            DialPadKey1PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B1_pressed.png", UriKind.Relative));
            DialPadKey2PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B2_pressed.png", UriKind.Relative));
            DialPadKey3PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B3_pressed.png", UriKind.Relative));
            DialPadKey4PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B4_pressed.png", UriKind.Relative));
            DialPadKey5PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B5_pressed.png", UriKind.Relative));
            DialPadKey6PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B6_pressed.png", UriKind.Relative));
            DialPadKey7PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B7_pressed.png", UriKind.Relative));
            DialPadKey8PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B8_pressed.png", UriKind.Relative));
            DialPadKey9PressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B9_pressed.png", UriKind.Relative));
            DialPadKeyStarPressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Bstar_pressed.png", UriKind.Relative));
            DialPadKeySharpPressImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Bsharp_pressed.png", UriKind.Relative));

            // The rollover loads run 1 to 9 and then 0, unlike the idle and pressed groups above.
            // Each line sets its own property, so the order has no effect on the result.
            DialPadKey1RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B1_rollover.png", UriKind.Relative));
            DialPadKey2RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B2_rollover.png", UriKind.Relative));
            DialPadKey3RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B3_rollover.png", UriKind.Relative));
            DialPadKey4RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B4_rollover.png", UriKind.Relative));
            DialPadKey5RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B5_rollover.png", UriKind.Relative));
            DialPadKey6RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B6_rollover.png", UriKind.Relative));
            DialPadKey7RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B7_rollover.png", UriKind.Relative));
            DialPadKey8RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B8_rollover.png", UriKind.Relative));
            DialPadKey9RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B9_rollover.png", UriKind.Relative));
            DialPadKey0RolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/B0_rollover.png", UriKind.Relative));
            DialPadKeyStarRolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Bstar_rollover.png", UriKind.Relative));
            DialPadKeySharpRolloverImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/Bsharp_rollover.png", UriKind.Relative));

        }
        /// <summary>
        /// Fills the home, work, mobile and other images used for phone-number types.
        /// </summary>
        private void LoadPhoneTypeImages()
        {
            HomeImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/home.png", UriKind.Relative));
            WorkImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/work.png", UriKind.Relative));
            MobileImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/mobile.png", UriKind.Relative));
            OtherImage = CreateTargetBitmapImage(new Uri("/" + myConfigurationDataManager.ProjectName + ";component/icons/other.png", UriKind.Relative));
        }

        /// <summary>
        /// Builds one new BitmapImage per call and keeps no cache, so two properties loaded from
        /// the same file still get distinct objects. Any exception from initializing the bitmap
        /// propagates to the loader and on out of Initialize. The result is not frozen.
        /// </summary>
        private BitmapImage CreateTargetBitmapImage(Uri sURI)
        {
            BitmapImage targetImage = new BitmapImage();
            // CacheOption and UriSource are set between BeginInit and EndInit because BitmapImage
            // only takes these settings during that initialization window. Any further setting,
            // such as decode size, must also go inside the pair.
            targetImage.CacheOption = BitmapCacheOption.Default;
            targetImage.BeginInit();
            targetImage.UriSource = sURI;
            // EndInit fixes the settings and starts loading from the pack URI. The object returned
            // is the same one the caller's property then stores.
            targetImage.EndInit();
            return targetImage;
        }
        #endregion
    }
}
