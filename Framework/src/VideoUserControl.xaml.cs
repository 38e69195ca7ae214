/*
 * Hosts local and remote video in Windows Forms panels inside a WPF control, and drives a
 * VideoControlModel taken from DataContext. The constructor builds one shared context menu, whose
 * items call into the model, and a storyboard that animates the local picture-in-picture grid.
 * Dragging the local panel with the left button moves the model's window coordinates. Releasing
 * the button or leaving the panel asks the model for a snapped location and animates the grid
 * there. Handlers do nothing when DataContext is not a VideoControlModel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Framework {
  /// <summary>
  /// Interaction logic for VideoUserControl.xaml
  /// </summary>
  public partial class VideoUserControl : System.Windows.Controls.UserControl, IDisposable {
    #region public properties

    public Forms.Panel LocalPanel {
      get { return localPanel; }
    }

    public Forms.Panel RemotePanel {
      get { return remotePanel; }
    }

    public System.Windows.Controls.Grid LocalWindowGrid {
      get { return LocalWindow; }
    }

    public System.Windows.Controls.Grid RemoteWindowGrid {
      get { return RemoteWindow; }
    }

    public bool SmallPIPRatioChecked {
      set { smallS.Checked = value; }
    }

    public bool MediumPIPRatioChecked {
      set { mediumS.Checked = value; }
    }

    public bool LargePIPRatioChecked {
      set { largeS.Checked = value; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// The managers must be stored before the menu and storyboard are built, since both read text
    /// or configuration through them. InitializeComponent must run first, as the menu and
    /// storyboard attach to panels and grids it creates.
    /// </summary>
    public VideoUserControl(ILanguageManager languageManager, IConfigurationDataManager configurationDataManager) {
      myLanguageManager = languageManager;
      myConfigurationDataManager = configurationDataManager;
      InitializeComponent();
      InitializeContextMenu();
      InitializeStoryBoard();
    }

    /// <summary>
    /// Clears movingPIPAnimationActive as well, so that SnapPIPAnimation can start a new snap
    /// afterwards.
    /// </summary>
    public void StopPipAnimation() {
      if (movingPIPAnimationActive) {
        movingPIPAnimation.Stop();
        movingPIPAnimationActive = false;
      }
    }

    /// <summary>
    /// The image loads from the pack URI when EndInit runs, so UriSource must be set between
    /// BeginInit and EndInit.
    /// </summary>
    private BitmapImage CreateTargetBitmapImage(Uri sURI) {
      BitmapImage bitmapImage = new BitmapImage();
      bitmapImage.CacheOption = BitmapCacheOption.Default;
      bitmapImage.BeginInit();
      bitmapImage.UriSource = sURI;
      bitmapImage.EndInit();
      return bitmapImage;
    }

    /// <summary>
    /// Loads a pause icon from the resources of the configured project and converts it to a
    /// System.Drawing.Bitmap, because the Forms image hosts need a Drawing image. It does this by
    /// encoding the WPF bitmap as PNG into memory and decoding it again. The local icon is scaled
    /// to 42 by 42 pixels and the remote one to 250 by 205.
    /// </summary>
    private System.Drawing.Image GetPauseImage(bool localPause) {
      BitmapImage bitmapImage;
      if (localPause) {
        bitmapImage = CreateTargetBitmapImage(new Uri("pack://application:,,,/" + myConfigurationDataManager.ProjectName + ";component/icons/" + @"videoPauseON.png"));
      }
      else {
        bitmapImage = CreateTargetBitmapImage(new Uri("pack://application:,,,/" + myConfigurationDataManager.ProjectName + ";component/icons/" + @"videoPaused.png"));
      }

      using (MemoryStream sImage = new MemoryStream()) {
        var pngencoder = new PngBitmapEncoder();
        pngencoder.Frames.Add(BitmapFrame.Create(bitmapImage));
        pngencoder.Save(sImage);
        // The Bitmap is decoded while the stream is still open, before the using block disposes
        // it.
        System.Drawing.Bitmap pauseImage = new System.Drawing.Bitmap(sImage);
        if (localPause)
          pauseImage = new System.Drawing.Bitmap(pauseImage, 42, 42);
        else
          pauseImage = new System.Drawing.Bitmap(pauseImage, 250, 205);
        return pauseImage;
      }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Runs when the snap ends. FillBehavior is Stop, so the animated Canvas values are released at
    /// this point, and the model is told to set the PIP location. The flag is cleared so that the
    /// next snap can start.
    /// </summary>
    private void MovingPIPAnimation_Completed(object sender, EventArgs e) {
      if (DataContext != null) {
        VideoControlModel videoControlModel = DataContext as VideoControlModel;
        if (videoControlModel != null)
          videoControlModel.SetPIPLocation();
      }
      movingPIPAnimationActive = false;
    }

    /// <summary>
    /// Both animations use the storyboard's 500 ms duration and target LocalWindow's Canvas.Left
    /// and Canvas.Top. Their To value of 2 is only a starting value, because SnapPIPAnimation
    /// overwrites it before each Begin.
    /// </summary>
    private void InitializeStoryBoard() {
      Duration duration = new Duration(TimeSpan.FromMilliseconds(500.0));

      pipLeftAnimation = new DoubleAnimation();
      pipLeftAnimation.Duration = duration;
      pipLeftAnimation.To = 2;

      pipTopAnimation = new DoubleAnimation();
      pipTopAnimation.Duration = duration;
      pipTopAnimation.To = 2;

      movingPIPAnimation = new Storyboard();
      movingPIPAnimation.Duration = duration;
      movingPIPAnimation.Children.Add(pipLeftAnimation);
      movingPIPAnimation.Children.Add(pipTopAnimation);

      Storyboard.SetTarget(pipLeftAnimation, LocalWindow);
      Storyboard.SetTarget(pipTopAnimation, LocalWindow);
      Storyboard.SetTargetProperty(pipLeftAnimation, new PropertyPath(Canvas.LeftProperty));
      Storyboard.SetTargetProperty(pipTopAnimation, new PropertyPath(Canvas.TopProperty));

      movingPIPAnimation.FillBehavior = FillBehavior.Stop;
      movingPIPAnimation.Completed += MovingPIPAnimation_Completed;
      movingPIPAnimationActive = false;

      // The pause images can be built here because myConfigurationDataManager has already been
      // assigned.
      LocalVideoPauseImageLocation.Image = GetPauseImage(true);
      RemoteVideoPauseImageLocation.Image = GetPauseImage(false);
    }

    /// <summary>
    /// muted true means the video is now paused, so the menu item offers to resume it.
    /// </summary>
    public void UpdatePauseText(bool muted) {
      if (muted) {
        pauseShortcut.Text = myLanguageManager.GetDisplayText("String_VideoMenuResumeVideo");
      }
      else {
        pauseShortcut.Text = myLanguageManager.GetDisplayText("String_VideoMenuPauseVideo");
      }
    }

    public void UpdateShowHideText(bool bVisible) {
      if (bVisible) {
        pipVisible.Text = myLanguageManager.GetDisplayText("String_VideoPIPVisibleHide");
      }
      else {
        pipVisible.Text = myLanguageManager.GetDisplayText("String_VideoPIPVisibleShow");
      }
    }

    /// <summary>
    /// A single menu instance serves both panels and both pause image hosts, so changes made by
    /// UpdateContextMenu show on all four. The size items sit in a submenu. pipVisible starts with
    /// the hide text, which matches a shown picture-in-picture.
    /// </summary>
    private void InitializeContextMenu() {
      videoMenu = new Forms.ContextMenu();
      LocalPanel.ContextMenu = videoMenu;
      RemotePanel.ContextMenu = videoMenu;
      LocalVideoPauseImageLocation.ContextMenu = videoMenu;
      RemoteVideoPauseImageLocation.ContextMenu = videoMenu;

      pipSize = new Forms.MenuItem();
      pipSize.Text = myLanguageManager.GetDisplayText("String_VideoMenuPreview");

      smallS = new Forms.MenuItem();
      smallS.Text = myLanguageManager.GetDisplayText("String_VideoMenuSmall");
      smallS.RadioCheck = true;
      smallS.Click += SmallS_Click;

      mediumS = new Forms.MenuItem();
      mediumS.Text = myLanguageManager.GetDisplayText("String_VideoMenuMedium");
      mediumS.RadioCheck = true;
      mediumS.Click += MediumS_Click;

      largeS = new Forms.MenuItem();
      largeS.Text = myLanguageManager.GetDisplayText("String_VideoMenuLarge");
      largeS.RadioCheck = true;
      largeS.Click += LargeS_Click;

      pipVisible = new Forms.MenuItem();
      pipVisible.Text = myLanguageManager.GetDisplayText("String_VideoPIPVisibleHide");
      pipVisible.Click += PipVisible_Click;

      pauseShortcut = new Forms.MenuItem();
      pauseShortcut.Text = myLanguageManager.GetDisplayText("String_VideoMenuPauseVideo");
      pauseShortcut.Click += PauseVideo_Click;

      endShortcut = new Forms.MenuItem();
      endShortcut.Text = myLanguageManager.GetDisplayText("String_VideoMenuEndVideo");
      endShortcut.Click += EndVideo_Click;

      pipSize.MenuItems.Add(smallS);
      pipSize.MenuItems.Add(mediumS);
      pipSize.MenuItems.Add(largeS);

      videoMenu.MenuItems.Add(pipSize);
      videoMenu.MenuItems.Add(pipVisible);
      videoMenu.MenuItems.Add(pauseShortcut);
      videoMenu.MenuItems.Add(endShortcut);
    }

    /// <summary>
    /// Called on a right-button press. In big preview the size submenu and show/hide item are left
    /// out, which leaves only pause and end. The items live in fields, so clearing and re-adding
    /// them keeps the same objects and handlers.
    /// </summary>
    private void UpdateContextMenu() {
      var vm = DataContext as VideoControlModel;
      if (vm != null) {
        videoMenu.MenuItems.Clear();
        if (!vm.BigPreview) {
          videoMenu.MenuItems.Add(pipSize);
          videoMenu.MenuItems.Add(pipVisible);
        }
        videoMenu.MenuItems.Add(pauseShortcut);
        videoMenu.MenuItems.Add(endShortcut);
      }
    }

    /// <summary>
    /// Toggles pause on the model's LocalVideoMuted state, then sets the item text to match the new
    /// state.
    /// </summary>
    private void PauseVideo_Click(object sender, System.EventArgs e) {
      var viewModel = DataContext as VideoControlModel;

      if (viewModel != null) {
        if (viewModel.LocalVideoMuted) {
          viewModel.ResumeVideoSession(true);
          UpdatePauseText(false);
        }
        else {
          viewModel.PauseVideoSession(true);
          UpdatePauseText(true);
        }
      }
    }

    private void EndVideo_Click(object sender, System.EventArgs e) {
      var viewModel = DataContext as VideoControlModel;

      if (viewModel != null) {
        viewModel.StopVideoSession();
      }
    }

    /// <summary>
    /// Any value other than Hidden, such as Collapsed, counts as shown and becomes Hidden.
    /// </summary>
    private void PipVisible_Click(object sender, System.EventArgs e) {
      var viewModel = DataContext as VideoControlModel;

      if (viewModel != null) {
        if (viewModel.LocalWindowVisibility == Visibility.Hidden) {
          viewModel.LocalWindowVisibility = Visibility.Visible;
        }
        else {
          viewModel.LocalWindowVisibility = Visibility.Hidden;
        }
      }
    }

    private void LargeS_Click(object sender, System.EventArgs e) {
      var vm = DataContext as VideoControlModel;
      if (vm != null) {
        vm.PIPRatio = VideoControlModel.PIPSize.Large;
      }
    }

    private void MediumS_Click(object sender, System.EventArgs e) {
      var vm = DataContext as VideoControlModel;
      if (vm != null) {
        vm.PIPRatio = VideoControlModel.PIPSize.Medium;
      }
    }

    private void SmallS_Click(object sender, System.EventArgs e) {
      var vm = DataContext as VideoControlModel;
      if (vm != null) {
        vm.PIPRatio = VideoControlModel.PIPSize.Small;
      }
    }

    /// <summary>
    /// A left press outside big preview starts a drag and records where in the panel it began.
    /// MouseMove uses that point as its anchor.
    /// </summary>
    private void LocalPanel_MouseDown(object sender, MouseEventArgs e) {
      var vm = DataContext as VideoControlModel;
      if (e.Button == MouseButtons.Right) {
        if (vm != null) {
          UpdateContextMenu();
        }
      }
      else if (e.Button == MouseButtons.Left) {
        if (vm != null && !vm.BigPreview) {
          vm.MovingLocalVideoWindowStarted = true;
          mousePositionInPIP = e.Location;
        }
      }
    }

    /// <summary>
    /// Ends the drag. The model updates its PIP location, then SnapPIPAnimation animates the grid
    /// to the location the model calculates.
    /// </summary>
    private void LocalPanel_MouseUp(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        var vm = DataContext as VideoControlModel;
        if (vm != null && !vm.BigPreview) {
          vm.MovingLocalVideoWindowStarted = false;
          vm.UpdatePIPLocation();
          SnapPIPAnimation();
        }
      }
    }

    /// <summary>
    /// movingLocalVideoWindow blocks nested calls while the model's setters run. Each move adds the
    /// cursor's offset from the press point to the current coordinates. For example, after a press
    /// at (10, 10), a move to (15, 12) shifts the window by (5, 2).
    /// </summary>
    private void LocalPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
      if (!movingLocalVideoWindow) {
        movingLocalVideoWindow = true;

        var vm = DataContext as VideoControlModel;
        if (vm != null && !vm.BigPreview) {
          if (vm.MovingLocalVideoWindowStarted) {
            vm.LocalVideoWindowLeft = (e.X - (mousePositionInPIP.X) + vm.LocalVideoWindowLeft);
            vm.LocalVideoWindowTop = (e.Y - (mousePositionInPIP.Y) + vm.LocalVideoWindowTop);
          }
        }
        movingLocalVideoWindow = false;
      }
    }

    /// <summary>
    /// Leaving the panel ends a drag the same way as releasing the button, so the drag does not
    /// continue after the cursor has left.
    /// </summary>
    private void LocalPanel_MouseLeave(object sender, System.EventArgs e) {
      if (DataContext != null) {
        var vm = DataContext as VideoControlModel;
        if (vm != null && !vm.BigPreview) {
          vm.MovingLocalVideoWindowStarted = false;
          vm.UpdatePIPLocation();
          SnapPIPAnimation();
        }
      }
    }

    /// <summary>
    /// Only one snap runs at a time. A call made while the flag is set is ignored. The model fills
    /// left and top through ref parameters, and these become the To values before Begin.
    /// </summary>
    private void SnapPIPAnimation() {
      if (DataContext != null && movingPIPAnimationActive == false) {
        var vm = DataContext as VideoControlModel;
        if (vm != null) {
          movingPIPAnimationActive = true;
          double left = 0;
          double top = 0;
          vm.CalculatePIPLocation(ref left, ref top);
          pipLeftAnimation.To = left;
          pipTopAnimation.To = top;
          movingPIPAnimation.Begin();
        }
      }
    }

    /// <summary>
    /// The remote panel only refreshes the menu and has no drag handling.
    /// </summary>
    private void remotePanel_MouseDown(object sender, MouseEventArgs e) {
      var vm = DataContext as VideoControlModel;
      if (vm != null && e.Button == MouseButtons.Right) {
        UpdateContextMenu();
      }
    }

    public void Dispose() {
      LocalPanel.Dispose();
      RemotePanel.Dispose();
    }

    #endregion

    #region private properties

    // Context menu
    private Forms.ContextMenu videoMenu;

    private Forms.MenuItem pipSize;
    private Forms.MenuItem smallS;
    private Forms.MenuItem mediumS;
    private Forms.MenuItem largeS;
    private Forms.MenuItem pauseShortcut;
    private Forms.MenuItem endShortcut;
    private Forms.MenuItem pipVisible;
    private bool movingLocalVideoWindow;
    /// <summary>
    /// Cursor position within the local panel at the left press, in panel pixels.
    /// </summary>
    private System.Drawing.Point mousePositionInPIP;
    private ILanguageManager myLanguageManager;
    private IConfigurationDataManager myConfigurationDataManager;
    private Storyboard movingPIPAnimation;
    private DoubleAnimation pipLeftAnimation;
    private DoubleAnimation pipTopAnimation;
    /// <summary>
    /// Set from a snap's Begin until Completed or StopPipAnimation; it blocks overlapping snaps.
    /// </summary>
    private bool movingPIPAnimationActive;

    #endregion
  }
}
