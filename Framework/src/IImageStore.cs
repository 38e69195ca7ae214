/*
 * Holds the BitmapImage objects drawn by the WPF views: dial pad keys, call control, forwarding
 * and video buttons, theme images and phone-type icons. Most buttons come as a family of separate
 * properties, one per visual state (base, MouseOver, MouseDown, Selected, SelectedMouseOver, ON),
 * so a view picks the property that fits its current state. Families differ: MuteImage, for
 * example, has MouseOver but no MouseDown. Every property has a setter, so any holder of the store
 * can swap an image, and as an IManageable it also has Enable, Disable and Initialize.
 */
using System.Windows.Media.Imaging;

namespace Framework {
  public interface IImageStore : IManageable {
    /// <summary>
    /// The hover and pressed variants of EndCallImage are declared further down with the other
    /// button states.
    /// </summary>
    BitmapImage EndCallImage { get; set; }
    /// <summary>
    /// The close key has only this one state, unlike the twelve keys that follow.
    /// </summary>
    BitmapImage DialPadKeyCloseImage { get; set; }
    /// <summary>
    /// Base images for the twelve keys 0 to 9, star and sharp. Each key has two more sets below,
    /// Press and Rollover, so 12 × 3 = 36 key images plus the close key give 37 dial pad key
    /// properties.
    /// </summary>
    BitmapImage DialPadKey0Image { get; set; }
    BitmapImage DialPadKey1Image { get; set; }
    BitmapImage DialPadKey2Image { get; set; }
    BitmapImage DialPadKey3Image { get; set; }
    BitmapImage DialPadKey4Image { get; set; }
    BitmapImage DialPadKey5Image { get; set; }
    BitmapImage DialPadKey6Image { get; set; }
    BitmapImage DialPadKey7Image { get; set; }
    BitmapImage DialPadKey8Image { get; set; }
    BitmapImage DialPadKey9Image { get; set; }
    BitmapImage DialPadKeyStarImage { get; set; }
    BitmapImage DialPadKeySharpImage { get; set; }
    /// <summary>
    /// Press set, in the same key order as the base set.
    /// </summary>
    BitmapImage DialPadKey0PressImage { get; set; }
    BitmapImage DialPadKey1PressImage { get; set; }
    BitmapImage DialPadKey2PressImage { get; set; }
    BitmapImage DialPadKey3PressImage { get; set; }
    BitmapImage DialPadKey4PressImage { get; set; }
    BitmapImage DialPadKey5PressImage { get; set; }
    BitmapImage DialPadKey6PressImage { get; set; }
    BitmapImage DialPadKey7PressImage { get; set; }
    BitmapImage DialPadKey8PressImage { get; set; }
    BitmapImage DialPadKey9PressImage { get; set; }
    BitmapImage DialPadKeyStarPressImage { get; set; }
    BitmapImage DialPadKeySharpPressImage { get; set; }
    /// <summary>
    /// Rollover set in the same order; the key images are named Press and Rollover rather than
    /// MouseDown and MouseOver as on the other buttons.
    /// </summary>
    BitmapImage DialPadKey0RolloverImage { get; set; }
    BitmapImage DialPadKey1RolloverImage { get; set; }
    BitmapImage DialPadKey2RolloverImage { get; set; }
    BitmapImage DialPadKey3RolloverImage { get; set; }
    BitmapImage DialPadKey4RolloverImage { get; set; }
    BitmapImage DialPadKey5RolloverImage { get; set; }
    BitmapImage DialPadKey6RolloverImage { get; set; }
    BitmapImage DialPadKey7RolloverImage { get; set; }
    BitmapImage DialPadKey8RolloverImage { get; set; }
    BitmapImage DialPadKey9RolloverImage { get; set; }
    BitmapImage DialPadKeyStarRolloverImage { get; set; }
    BitmapImage DialPadKeySharpRolloverImage { get; set; }
    BitmapImage GaldeviaLogImage { get; set; }
    /// <summary>
    /// Of the big and small phone button images, only the small one has a mouseover variant.
    /// </summary>
    BitmapImage BigPhoneButtonImage { get; set; }
    BitmapImage SmallPhoneButtonImage { get; set; }
    BitmapImage SmallPhoneButtonMouseoverImage { get; set; }
    BitmapImage SettingsImage { get; set; }
    /// <summary>
    /// Base images only; DeskPhone and UseComputer get MouseOver, MouseDown, Selected and
    /// SelectedMouseOver below, while UseTelecommuter gets only MouseDown and MouseOver.
    /// </summary>
    BitmapImage DeskPhoneImage { get; set; }
    BitmapImage UseComputerImage { get; set; }
    BitmapImage UseTelecommuterImage { get; set; }
    BitmapImage ContactCardConfImage { get; set; }
    BitmapImage DialPadImage { get; set; }
    BitmapImage HoldCallImage { get; set; }
    BitmapImage RetrieveCallImage { get; set; }
    BitmapImage UnmuteImage { get; set; }
    BitmapImage MuteImage { get; set; }
    BitmapImage ConferenceImage { get; set; }
    BitmapImage ToastAcceptImage { get; set; }
    BitmapImage VerticalBarImage { get; set; }
    BitmapImage MakeCallImage { get; set; }
    BitmapImage TransferCallImage { get; set; }
    /// <summary>
    /// SpeakOn and SpeakMuted get MouseOver and MouseDown variants below, and SpeakMuted also an ON
    /// variant; SpeakDisabled stays a single image.
    /// </summary>
    BitmapImage SpeakDisabledImage { get; set; }
    BitmapImage SpeakOnImage { get; set; }
    BitmapImage SpeakMutedImage { get; set; }
    BitmapImage ArrowImage { get; set; }
    /// <summary>
    /// Forwarding and ForwardingVoiceMail get MouseOver, MouseDown, Selected and SelectedMouseOver
    /// below, while ForwardingOff has only this base image.
    /// </summary>
    BitmapImage ForwardingImage { get; set; }
    BitmapImage ForwardingOffImage { get; set; }
    BitmapImage ForwardingVoiceMailImage { get; set; }
    BitmapImage DisclaimerImage { get; set; }
    BitmapImage SpeakOnImageMouseOver { get; set; }
    BitmapImage SpeakMutedImageMouseOver { get; set; }
    BitmapImage SpeakOnImageMouseDown { get; set; }
    BitmapImage SpeakMutedImageMouseDown { get; set; }
    BitmapImage SpeakMutedImageON { get; set; }
    /// <summary>
    /// ChevronAlt, ChevronAltBlack and ChevronGreen follow further down, and only ChevronGreen
    /// repeats the MouseOver and MouseDown pair.
    /// </summary>
    BitmapImage ChevronImage { get; set; }
    BitmapImage ChevronImageMouseOver { get; set; }
    BitmapImage ChevronImageMouseDown { get; set; }
    BitmapImage EndCallImageMouseOver { get; set; }
    BitmapImage EndCallImageMouseDown { get; set; }
    BitmapImage SettingsImageMouseDown { get; set; }
    BitmapImage SettingsImageMouseOver { get; set; }
    /// <summary>
    /// Settings carries five states: base, MouseOver, MouseDown, Selected and SelectedMouseOver.
    /// </summary>
    BitmapImage SettingsImageSelected { get; set; }
    BitmapImage SettingsImageSelectedMouseOver { get; set; }
    BitmapImage DeskPhoneImageMouseOver { get; set; }
    BitmapImage DeskPhoneImageMouseDown { get; set; }
    BitmapImage DeskPhoneImageSelected { get; set; }
    BitmapImage DeskPhoneImageSelectedMouseOver { get; set; }
    BitmapImage UseComputerImageMouseOver { get; set; }
    BitmapImage UseComputerImageMouseDown { get; set; }
    BitmapImage UseTelecommuterImageMouseDown { get; set; }
    BitmapImage UseTelecommuterImageMouseOver { get; set; }
    BitmapImage UseComputerImageSelected { get; set; }
    BitmapImage UseComputerImageSelectedMouseOver { get; set; }
    BitmapImage DialPadImageMouseOver { get; set; }
    BitmapImage DialPadImageMouseDown { get; set; }
    BitmapImage DialPadImageSelected { get; set; }
    BitmapImage HoldCallImageMouseOver { get; set; }
    /// <summary>
    /// HoldCallImage has MouseOver and ON but no MouseDown, and UnmuteImage has the same pair,
    /// while RetrieveCallImage has only its base image.
    /// </summary>
    BitmapImage HoldCallImageON { get; set; }
    BitmapImage UnmuteImageMouseOver { get; set; }
    BitmapImage UnmuteImageON { get; set; }
    BitmapImage MuteImageMouseOver { get; set; }
    BitmapImage ConferenceImageMouseOver { get; set; }
    BitmapImage ConferenceImageMouseDown { get; set; }
    BitmapImage MakeCallImageMouseOver { get; set; }
    BitmapImage MakeCallImageMouseDown { get; set; }
    BitmapImage TransferCallImageMouseOver { get; set; }
    BitmapImage TransferCallImageMouseDown { get; set; }
    BitmapImage ForwardingImageMouseOver { get; set; }
    BitmapImage ForwardingImageMouseDown { get; set; }
    BitmapImage ForwardingImageSelected { get; set; }
    BitmapImage ForwardingImageSelectedMouseOver { get; set; }
    BitmapImage ForwardingVoiceMailImageMouseDown { get; set; }
    BitmapImage ForwardingVoiceMailImageMouseOver { get; set; }
    BitmapImage ForwardingVoiceMailImageSelected { get; set; }
    BitmapImage ForwardingVoiceMailImageSelectedMouseOver { get; set; }
    /// <summary>
    /// VideoActive, VideoMute, VideoClose, EscalateToVideo and VideoMaybe come with MouseOver and
    /// MouseDown, and VideoMute adds ON. NoCamera, VideoInactive, VideoPaused, VideoWarning and
    /// VideoInformation are single images.
    /// </summary>
    BitmapImage NoCameraImage { get; set; }
    BitmapImage VideoActiveImage { get; set; }
    BitmapImage VideoActiveImageMouseOver { get; set; }
    BitmapImage VideoActiveImageMouseDown { get; set; }
    BitmapImage VideoInactiveImage { get; set; }
    BitmapImage VideoMuteImage { get; set; }
    BitmapImage VideoMuteImageMouseOver { get; set; }
    BitmapImage VideoMuteImageMouseDown { get; set; }
    BitmapImage VideoMuteImageON { get; set; }
    BitmapImage VideoCloseImage { get; set; }
    BitmapImage VideoCloseImageMouseOver { get; set; }
    BitmapImage VideoCloseImageMouseDown { get; set; }
    BitmapImage VideoPausedImage { get; set; }
    BitmapImage VideoWarningImage { get; set; }
    BitmapImage VideoInformationImage { get; set; }
    BitmapImage EscalateToVideoImage { get; set; }
    BitmapImage EscalateToVideoImageMouseOver { get; set; }
    BitmapImage EscalateToVideoImageMouseDown { get; set; }
    BitmapImage VideoMaybeImage { get; set; }
    BitmapImage VideoMaybeImageMouseOver { get; set; }
    BitmapImage VideoMaybeImageMouseDown { get; set; }
    BitmapImage ChevronAltImage { get; set; }
    BitmapImage ChevronAltBlackImage { get; set; }
    BitmapImage ChevronGreenImage { get; set; }
    BitmapImage ChevronGreenImageMouseOver { get; set; }
    BitmapImage ChevronGreenImageMouseDown { get; set; }
    /// <summary>
    /// IConfigurationDataManager separately reports IsGaldeviaDefaultThemeEnabled and
    /// ThemeInRegistry.
    /// </summary>
    BitmapImage GaldeviaDefaultThemeImage { get; set; }
    BitmapImage GaldeviaLiteThemeImage { get; set; }
    BitmapImage ASeparator { get; set; }
    /// <summary>
    /// These four match the Home, Work, Mobile and Other Tel properties on IContact.
    /// </summary>
    BitmapImage HomeImage { get; set; }
    BitmapImage WorkImage { get; set; }
    BitmapImage MobileImage { get; set; }
    BitmapImage OtherImage { get; set; }
  }
}
