using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using Framework;

namespace Framework
{
    /// <summary>
    /// Styles a custom-drawn window frame: border colors, corner radius, pane row sizes, drag
    /// strips and DWM blur. Owns at most one GDI region handle. InitializeWinComponents, and for
    /// video windows InitializeIMWinVideoComponents, must run before the styling methods, which
    /// dereference those elements.
    /// </summary>
    public class ChromeHelper : IDisposable
    {
        /// <summary>
        /// Set by InitializePaneColor; border updates before that assign a null brush.
        /// </summary>
        private Brush currentActiveBorderBrush;
        private IConfigurationDataManager myConfigurationDataManager;
        private string themeName;
        private bool disposed;

        /// <summary>
        /// stores the region to erase when exiting TUI
        /// </summary>
        private IntPtr lastRegion = IntPtr.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChromeHelper"/> class.
        /// </summary>
        public ChromeHelper(IntPtr handle, Window window, IConfigurationDataManager configurationDataManager)
        {
            // Glass starts off; UpdateIsGlassEnabled sets it from desktop composition.
            IsGlassEnabled = false;
            disposed = false;
            WindowHandle = handle;
            Window = window;
            myConfigurationDataManager = configurationDataManager;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is theme active.
        /// </summary>
        /// <value><c>true</c> if this instance is theme active; otherwise, <c>false</c>.</value>
        private static bool IsThemeActive
        {
            get { return NativeMethods.IsThemeActive(); }
        }

        /// <summary>
        /// Gets a value indicating whether gets whether this window is onn top of all windows
        /// </summary>
        /// <value><c>true</c> if [is window on top]; otherwise, <c>false</c>.</value>
        private bool IsWindowOnTop
        {
            // True only while this window is the foreground window; this is not a topmost z-order
            // check.
            get { return NativeMethods.GetForegroundWindow().Equals(WindowHandle); }
        }

        #region Windows Components

        /// <summary>
        /// Gets or sets WindowBorderOutline.
        /// </summary>
        public Border WindowBorderOutline { get; set; }

        /// <summary>
        /// Gets or sets WindowBorder.
        /// </summary>
        public Border WindowBorder { get; set; }

        /// <summary>
        /// Gets or sets WindowRectangle.
        /// </summary>
        public Rectangle WindowRectangle { get; set; }

        /// <summary>
        /// Gets or sets Windowpane.
        /// </summary>
        public Canvas Windowpane { get; set; }

        /// <summary>
        /// Gets or sets WindowpaneGrid.
        /// </summary>
        public RowDefinition WindowpaneGrid { get; set; }

        /// <summary>
        /// Gets or sets WindowHandle.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Gets or sets window.
        /// </summary>
        public Window Window { get; set; }

        /// <summary>
        /// Gets or sets paneOffset.
        /// </summary>
        public int PaneOffset { get; set; }

        /// <summary>
        /// Gets or sets videoGrid.
        /// </summary>
        public RowDefinition VideoGrid { get; set; }

        /// <summary>
        /// Gets or sets videoControlPaneGrid.
        /// </summary>
        public RowDefinition VideoControlPaneGrid { get; set; }

        /// <summary>
        /// Gets or sets videoControlPaneBorder.
        /// </summary>
        public Border VideoControlPaneBorder { get; set; }
        
        /// <summary>
        /// Gets or sets videoControlPane.
        /// </summary>
        public Canvas VideoControlPane { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this instance is glass enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is glass enabled; otherwise, <c>false</c>.</value>
        public bool IsGlassEnabled { get; set; }

        /// <summary>
        /// Initializes the win components.
        /// </summary>
        /// <param name="borderOutline">The border outline.</param>
        /// <param name="border">The border.</param>
        /// <param name="rect">The rect.</param>
        /// <param name="pane">The pane.</param>
        /// <param name="paneGrid">The pane grid.</param>
        public void InitializeWinComponents(Border borderOutline, Border border, Rectangle rect, Canvas pane, RowDefinition paneGrid)
        {
            WindowBorderOutline = borderOutline;
            WindowBorder = border;
            WindowRectangle = rect;
            Windowpane = pane;
            WindowpaneGrid = paneGrid;
        }

        /// <summary>
        /// Initializes the instant message window video components.
        /// </summary>
        /// <param name="videoControlPane">The video control pane.</param>
        /// <param name="videoControlPaneBorder">The video control pane border.</param>
        /// <param name="videoControlPaneGrid">The video control pane grid.</param>
        /// <param name="videoGrid">The video grid.</param>
        public void InitializeIMWinVideoComponents(Canvas videoControlPane, Border videoControlPaneBorder, RowDefinition videoControlPaneGrid, RowDefinition videoGrid)
        {
            VideoGrid = videoGrid;
            VideoControlPaneGrid = videoControlPaneGrid;
            VideoControlPaneBorder = videoControlPaneBorder;
            VideoControlPane = videoControlPane;
        }

        /// <summary>
        /// Retrieves the currently active theme.
        /// </summary>
        private void GetCurrentThemeInfo()
        {
            // With no visual style, "Classic" is used so the radius logic picks square corners.
            if (!NativeMethods.IsThemeActive())
            {
                themeName = "Classic";
                return;
            }

            // This method accesses the current Theme.
            var filename = new System.Text.StringBuilder(260);
            var color = new System.Text.StringBuilder(260);
            var size = new System.Text.StringBuilder(260);
            NativeMethods.GetCurrentThemeName(filename, filename.Capacity, color, color.Capacity, size, size.Capacity);
            string fullFileName = filename.ToString();
            // Only the base name of the style file is kept, e.g. a path ending in Aero.msstyles
            // gives "Aero"; the match below ignores case.
            themeName = System.IO.Path.GetFileNameWithoutExtension(fullFileName);
        }

        /// <summary>
        /// Used to get glass enabled status
        /// </summary>
        /// <returns>
        /// Returns whether or not the composition is enabled
        /// </returns>
        private static bool DwmIsCompositionEnabled()
        {
            var isEnabled = false;

            // Before Windows 7 the DWM call is skipped and composition counts as off, so glass is
            // never enabled there.
            if (Utilities.IsOSWindows7OrNewer)
            {
                NativeMethods.DwmIsCompositionEnabled(out isEnabled);
            }

            return isEnabled;
        }

        /// <summary>
        /// Tries to get users glass color
        /// </summary>
        /// <returns>Returns the color of the users glass</returns>
        private Color TryGetGlassColor()
        {
            var color = myConfigurationDataManager.GetGlassColor();
            var gColor = Utilities.GetColorFromArgbDword(color);
            return gColor;
        }

        /// <summary>
        /// Enable Glass for Client Area.
        /// Blur Behind Window Attribute.
        /// Enables forms to render partially translucent with blurring behind form.
        /// </summary>
        private void EnableBlurBehindWindow()
        {
            try
            {
                // When composition is off nothing changes, and any earlier region stays held until
                // the next call or Dispose.
                if (!DwmIsCompositionEnabled())
                {
                    return;
                }

                // Before the window's source is created this handle is zero.
                var windowHandle = new WindowInteropHelper(Window).Handle;
                if (windowHandle == IntPtr.Zero)
                {
                    // The exception lands in the general catch below, so the call ends with only a
                    // debug log entry and no blur.
                    throw new System.InvalidOperationException();
                }

                //// Confirm DirectX rendering is disabled or you will see a Hole
                Window.Background = Brushes.Transparent;

                //// Remove the previous region or many holes may be created
                if (lastRegion != IntPtr.Zero)
                {
                    // Deleting the old handle before creating the next keeps at most one region
                    // alive per instance.
                    NativeMethods.DeleteObject(lastRegion);
                }

                // FromVisual returns null for a window with no presentation source; the resulting
                // exception is caught and logged the same way.
                var matrix = PresentationSource.FromVisual(Window).CompositionTarget.TransformToDevice;
                // The region is in device pixels, so DIP sizes are scaled by the transform to
                // device. It covers a bottom strip of the window, WindowBorder.Height tall and
                // full width. Example at a scale of 1.5: Window.Height 600 and WindowBorder.Height
                // 100 give top 750 and bottom 900, and ActualWidth 400 gives right 600. The last
                // two arguments are ellipse sizes, twice the top-left corner radius, so a radius
                // of 8 yields 16.
                var region = NativeMethods.CreateRoundRectRgn(0, (int)((Window.Height - WindowBorder.Height) * matrix.M22), (int)(Window.ActualWidth * matrix.M11), (int)(Window.Height * matrix.M22), (int)(2 * WindowBorder.CornerRadius.TopLeft), (int)(2 * WindowBorder.CornerRadius.TopLeft));
                // The handle is kept so the next call or Dispose can delete it; it is not deleted
                // in this method after being passed to DWM.
                lastRegion = region;
                var blurBehind = new NativeMethods.DWM_BLURBEHIND
                {
                    fEnable = true,
                    fTransitionOnMaximized = false,
                    hRgnBlur = region,
                    dwFlags = NativeMethods.DWM_BB.Enable | NativeMethods.DWM_BB.BlurRegion | NativeMethods.DWM_BB.TransitionMaximized
                };

                NativeMethods.DwmEnableBlurBehindWindow(windowHandle, ref blurBehind);
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory passes through; every other failure is logged at debug level and
                // swallowed, so blur simply stays off.
                throw;
            }
            catch (Exception exc)
            {
                Logger.Debug("ChromeHelper.EnableBlurBehindWindow(): ", exc);
            }
        }

        /// <summary>
        /// Paints the dragging area for Guide TUI Windows
        /// </summary>
        /// <param name="area">Area to draw on</param>
        /// <param name="row">Defines the rows to be drawn</param>
        /// <param name="handler">Where to direct drag messages</param>
        public static void PaintDraggingArea(Panel area, RowDefinition row, MouseButtonEventHandler handler)
        {
            if (Utilities.IsOSWindows7OrNewer)
            {
                PaintWin7DraggingArea(area, row, handler);
            }
            else
            {
                PaintWinXPDraggingArea(area, row, handler);
            }
        }

        /// <summary>
        /// Paints the Dragging area for Windows 7
        /// </summary>
        /// <param name="area">Panel that is being drawn on</param>
        /// <param name="row">The grid row to draw on</param>
        /// <param name="handler">Where to direct drag messages</param>
        private static void PaintWin7DraggingArea(Panel area, RowDefinition row, MouseButtonEventHandler handler)
        {
            var captionMargin = SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight;
            var iconMargin = SystemParameters.SmallIconWidth + SystemParameters.ResizeFrameVerticalBorderWidth;
            // Leaves room on the right for the three caption buttons.
            var buttonMargin = SystemParameters.WindowCaptionButtonWidth * 3;

            // Clear resources
            area.Children.Clear();
            // Clearing first means repeated calls replace the strips and their handlers instead of
            // stacking them. The row is caption plus frame, e.g. 22 + 4 = 26.
            row.Height = new GridLength(captionMargin);

            // Create the dragging Rectangle Win7
            // This rectangle spans from the icon to the button on the top row of the window
            var dragRect1 = new Rectangle
            {
                Fill = Brushes.LightGray,
                Margin = new Thickness(iconMargin, SystemParameters.ResizeFrameHorizontalBorderHeight, buttonMargin, 0)
            };

            // handler must be non-null; building a delegate from Invoke on a null reference
            // throws.
            dragRect1.MouseLeftButtonDown += handler.Invoke;
            // Near-zero opacity keeps the strip invisible while the filled rectangle still takes
            // mouse presses.
            dragRect1.Opacity = 0.01;
            area.Children.Add(dragRect1);

            // Create the dragging Rectangle Win7
            // This rectangle spans the outer 5 pixels of the bottom row in the window
            var dragRect2 = new Rectangle
            {
                Fill = Brushes.LightGray,
                Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.SmallCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight - 3, SystemParameters.ResizeFrameVerticalBorderWidth, 0)
            };
            
            // This strip starts at small caption height plus frame minus 3 and runs to the bottom
            // of the row; with caption 22, small caption 16 and frame 4 it starts at 17 in a 26
            // row, leaving 9.
            dragRect2.MouseLeftButtonDown += handler.Invoke;
            dragRect2.Opacity = 0.01;
            area.Children.Add(dragRect2);
        }

        /// <summary>
        /// Paints the Dragging area for Windows XP
        /// </summary>
        /// <param name="area">Panel that is being drawn on</param>
        /// <param name="row">The grid row to draw on</param>
        /// <param name="handler">Where to direct drag messages</param>
        private static void PaintWinXPDraggingArea(Panel area, RowDefinition row, MouseButtonEventHandler handler)
        {
            // The XP strip uses fixed DIP margins rather than system metrics, so it does not
            // follow icon or caption button sizes.
            var captionMargin = SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight;

            // Clear resources
            area.Children.Clear();
            row.Height = new GridLength(captionMargin);

            // Create the dragging Rectangle XP
            // This rectangle spans from the icon to the button on the top row of the window
            var dragRect = new Rectangle
            {
                Fill = Brushes.LightGray,
                Margin = new Thickness(18, SystemParameters.ResizeFrameHorizontalBorderHeight, 70, 0)
            };

            dragRect.MouseLeftButtonDown += handler.Invoke;
            dragRect.Opacity = 0.01;
            area.Children.Add(dragRect);
        }

        /// <summary>
        /// Sets the pane border style
        /// </summary>
        public void SetPaneAreaBorderStyle()
        {
            if (Utilities.IsOSWindows7OrNewer)
            {
                SetWin7PaneBorderStyle();
            }
            else
            {
                SetWinXPPaneBorderStyle();
            }
        }

        /// <summary>
        /// Sets the pane no border
        /// </summary>
        public void SetPaneNoBorder()
        {
            // Fixed radius of 8 regardless of theme or glass. The offset is one less than the pane
            // row, e.g. a 38 row gives 37.
            WindowBorder.CornerRadius = new CornerRadius(8);
            WindowBorderOutline.CornerRadius = new CornerRadius(8);
            PaneOffset = (int)WindowpaneGrid.Height.Value - 1;
        }

        /// <summary>
        /// Order matters here: corner radius and border height are set before UpdateBlurWindow
        /// because the blur region is built from WindowBorder.CornerRadius and WindowBorder.Height.
        /// </summary>
        private void SetWin7PaneBorderStyle()
        {
            // Setup Variables
            SetPaneBorderCornerRadius();
            SetPaneBorderHeight();
            InitializePaneColor();
            UpdateBlurWindow();
        }

        private void SetWinXPPaneBorderStyle()
        {
            // Setup Variables
            SetPaneBorderCornerRadius();
            SetPaneBorderHeight();
            InitializePaneColor();
        }

        /// <summary>
        /// Sets the pane border corner radius
        /// </summary>
        private void SetPaneBorderCornerRadius()
        {
            // GetCurrentThemeInfo refreshes themeName on every call, so the radius follows the
            // current style. Only Aero with glass gets rounded corners; any unknown name,
            // including an empty file name, falls to square corners.
            GetCurrentThemeInfo();
            switch (themeName.ToUpperInvariant())
            {
                case "LUNA":
                case "CLASSIC":
                case "ZUNE":
                case "ROYALE":
                    WindowBorder.CornerRadius = new CornerRadius(0);
                    WindowBorderOutline.CornerRadius = new CornerRadius(0);
                    break;
                case "AERO":
                    // IsGlassEnabled is false from construction until UpdateIsGlassEnabled runs,
                    // so that must be called first to get the rounded frame.
                    if (IsGlassEnabled)
                    {
                        WindowBorder.CornerRadius = new CornerRadius(8);
                        WindowBorderOutline.CornerRadius = new CornerRadius(8);
                    }
                    else
                    {
                        WindowBorder.CornerRadius = new CornerRadius(0);
                        WindowBorderOutline.CornerRadius = new CornerRadius(0);
                    }

                    break;
                default:
                    WindowBorder.CornerRadius = new CornerRadius(0);
                    WindowBorderOutline.CornerRadius = new CornerRadius(0);
                    break;
            }
        }

        /// <summary>
        /// Sets the pane border height
        /// </summary>
        public void SetPaneBorderHeight()
        {
            // Needs InitializeWinComponents first. A non-null VideoControlPaneGrid with a positive
            // height also requires VideoControlPaneBorder, as InitializeIMWinVideoComponents sets
            // both.
            double diff;

            WindowBorder.BorderThickness = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight);
            // Example: a frame of 4 and a pane of 30 give 38, a 200 video row brings it to 238,
            // and a visible control pane border of 40 makes 278. Row heights are read through
            // Value, so these rows are expected to have absolute pixel heights.
            diff = (SystemParameters.ResizeFrameHorizontalBorderHeight * 2) + Windowpane.Height;

            if (VideoGrid != null)
            {
                diff += VideoGrid.Height.Value;
            }

            if (VideoControlPaneGrid != null)
            {
                var vcGridHeight = VideoControlPaneGrid.Height;
                if (vcGridHeight.Value > 0)
                {
                    diff += VideoControlPaneBorder.Height;
                }
            }

            // Set before the theme branch, which copies this height to WindowBorderOutline.Height.
            WindowBorder.Height = diff;
            Windowpane.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight);

            if (IsThemeActive)
            {
                SetPaneBorderHeightThemeActive();
            }
            else
            {
                SetPaneBorderHeightThemeInActive();
            }

            // Computed last because the theme branch above rewrites WindowpaneGrid.Height. Example
            // with a frame of 4 and a pane of 30: with no visible control row the offset is 38;
            // with a control row of 40 the pane row shrinks to 34 and the offset is 74.
            if (VideoControlPaneGrid != null)
            {
                PaneOffset = (int)WindowpaneGrid.Height.Value + (int)VideoControlPaneGrid.Height.Value;
            }
            else
            {
                PaneOffset = (int)WindowpaneGrid.Height.Value;
            }
        }

        /// <summary>
        /// Sets the pane border height when theme is active
        /// </summary>
        private void SetPaneBorderHeightThemeActive()
        {
            if (VideoControlPaneGrid != null)
            {
                var vcGridHeight = VideoControlPaneGrid.Height;
                if (vcGridHeight.Value > 0)
                {
                    // With a visible control row, the pane and rectangle drop their bottom margin
                    // so the pane meets the control pane, and the control pane border takes the
                    // bottom frame inset less one.
                    WindowRectangle.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, 0);
                    WindowpaneGrid.Height = new GridLength(SystemParameters.ResizeFrameHorizontalBorderHeight + Windowpane.Height);
                    Windowpane.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, 0);
                    VideoControlPaneBorder.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, 0, SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight - 1);
                }
                else
                {
                    WindowRectangle.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight);
                    WindowpaneGrid.Height = new GridLength((SystemParameters.ResizeFrameHorizontalBorderHeight * 2) + Windowpane.Height);
                }
            }
            else
            {
                WindowRectangle.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight);
                WindowpaneGrid.Height = new GridLength((SystemParameters.ResizeFrameHorizontalBorderHeight * 2) + Windowpane.Height);
            }

            WindowRectangle.Height = Windowpane.Height;
            WindowRectangle.Visibility = Visibility.Visible;
            WindowBorderOutline.Visibility = Visibility.Visible;
            WindowBorderOutline.Height = WindowBorder.Height;
        }

        /// <summary>
        /// Sets the pane border height when theme is inactive
        /// </summary>
        private void SetPaneBorderHeightThemeInActive()
        {
            // Without a visual style the outline and inner rectangle are hidden; rows are sized as
            // in the themed case.
            WindowBorderOutline.Visibility = Visibility.Hidden;
            WindowRectangle.Visibility = Visibility.Hidden;

            if (VideoControlPaneGrid != null)
            {
                var vcGridHeight = VideoControlPaneGrid.Height;
                if (vcGridHeight.Value > 0)
                {
                    WindowpaneGrid.Height = new GridLength(SystemParameters.ResizeFrameHorizontalBorderHeight + Windowpane.Height);
                    Windowpane.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight, SystemParameters.ResizeFrameVerticalBorderWidth, 0);
                    VideoControlPaneBorder.Margin = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, 0, SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight - 1);
                }
                else
                {
                    WindowpaneGrid.Height = new GridLength((SystemParameters.ResizeFrameHorizontalBorderHeight * 2) + Windowpane.Height);
                }
            }
            else
            {
                WindowpaneGrid.Height = new GridLength((SystemParameters.ResizeFrameHorizontalBorderHeight * 2) + Windowpane.Height);
            }
        }

        /// <summary>
        /// Initializes the pane color
        /// </summary>
        public void InitializePaneColor()
        {
            if (IsThemeActive)
            {
                // The configured glass color is an ARGB value converted to a color. Other themed
                // cases take system caption brushes; unthemed windows take the active border
                // brush.
                if (IsGlassEnabled)
                {
                    var color = TryGetGlassColor();
                    currentActiveBorderBrush = new SolidColorBrush(color);
                }
                else
                {
                    if (Utilities.IsOSWindows7OrNewer)
                    {
                        currentActiveBorderBrush = SystemColors.GradientActiveCaptionBrush;
                    }
                    else
                    {
                        currentActiveBorderBrush = SystemColors.ActiveCaptionBrush;
                    }
                }
            }
            else
            {
                currentActiveBorderBrush = SystemColors.ActiveBorderBrush;
            }

            // High contrast replaces the gradient with the system window brush.
            if (SystemParameters.HighContrast)
            {
                Windowpane.Background = SystemColors.WindowBrush;
                if (VideoControlPane != null)
                {
                    VideoControlPane.Background = SystemColors.WindowBrush;
                }
            }
            else
            {
                if (!myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
                {
                    // The resource must exist and be a LinearGradientBrush; FindResource throws
                    // for a missing key and the cast throws for another brush type. When
                    // IsGaldeviaDefaultThemeEnabled is true the pane keeps its current background,
                    // while the video control pane still gets the gradient.
                    Windowpane.Background = (LinearGradientBrush)Window.FindResource("ControlPaneBackGroundBrush");
                }

                if (VideoControlPane != null)
                {
                    VideoControlPane.Background = (LinearGradientBrush)Window.FindResource("ControlPaneBackGroundBrush");
                }
            }

            // Applies the brush right away so the border matches the current foreground state.
            UpdateBorderColor();
        }

        /// <summary>
        /// Updates the border color
        /// </summary>
        public void UpdateBorderColor()
        {
            if (IsWindowOnTop)
            {
                UpdateActiveBorderColor();
            }
            else
            {
                UpdateInActiveBorderColor();
            }
        }

        /// <summary>
        /// Updates the border color when activated
        /// </summary>
        public void UpdateActiveBorderColor()
        {
            if (IsThemeActive)
            {
                WindowBorder.BorderBrush = currentActiveBorderBrush;
                WindowBorderOutline.BorderBrush = SystemColors.ControlDarkDarkBrush;
                WindowRectangle.Stroke = SystemColors.ControlDarkDarkBrush;

                if (VideoControlPaneBorder != null)
                {
                    // A set VideoControlPaneBorder is taken to mean VideoControlPaneGrid is set
                    // too, since InitializeIMWinVideoComponents assigns both.
                    var vcGridHeight = VideoControlPaneGrid.Height;
                    if (vcGridHeight.Value > 0)
                    {
                        VideoControlPaneBorder.BorderBrush = SystemColors.ControlDarkDarkBrush;
                    }
                }

                if (IsGlassEnabled)
                {
                    // Under glass the active border is drawn slightly translucent.
                    WindowBorder.Opacity = 0.9;
                }
                else
                {
                    WindowBorder.Opacity = 1.0;
                }
            }
            else
            {
                // Without a theme opacity goes back to 1 in case it was lowered while themed.
                WindowBorder.Opacity = 1.0;
                WindowBorder.BorderBrush = currentActiveBorderBrush;

                if (VideoControlPaneBorder != null)
                {
                    if (VideoControlPaneGrid.Height.Value > 0)
                    {
                        VideoControlPaneBorder.BorderBrush = SystemColors.WindowBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the border color when deactivated
        /// </summary>
        private void UpdateInActiveBorderColor()
        {
            if (IsThemeActive)
            {
                if (IsGlassEnabled)
                {
                    WindowBorder.BorderBrush = currentActiveBorderBrush;
                    // Under glass an inactive border keeps the active brush but becomes almost
                    // fully transparent.
                    WindowBorder.Opacity = 0.01;
                }
                else
                {
                    if (Utilities.IsOSWindows7OrNewer)
                    {
                        WindowBorder.BorderBrush = SystemColors.GradientInactiveCaptionBrush;
                    }
                    else
                    {
                        WindowBorder.BorderBrush = SystemColors.InactiveCaptionBrush;
                    }

                    WindowBorder.Opacity = 1.0;
                }

                WindowBorderOutline.BorderBrush = SystemColors.ControlDarkBrush;
                WindowRectangle.Stroke = SystemColors.ControlLightBrush;

                if (VideoControlPaneBorder != null)
                {
                    var vcGridHeight = VideoControlPaneGrid.Height;
                    if (vcGridHeight.Value > 0)
                    {
                        VideoControlPaneBorder.BorderBrush = SystemColors.ControlLightBrush;
                    }
                }
            }
            else
            {
                WindowBorder.Opacity = 1.0;
                WindowBorder.BorderBrush = SystemColors.InactiveBorderBrush;

                if (VideoControlPaneBorder != null)
                {
                    if (VideoControlPaneGrid.Height.Value > 0)
                    {
                        VideoControlPaneBorder.BorderBrush = SystemColors.WindowBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the glass enabled state from the current desktop composition status
        /// </summary>
        public void UpdateIsGlassEnabled()
        {
            // Styling reads IsGlassEnabled, so call this before SetPaneAreaBorderStyle.
            IsGlassEnabled = DwmIsCompositionEnabled();
        }

        /// <summary>
        /// Updates the blur window.
        /// </summary>
        public void UpdateBlurWindow()
        {
            // Blur needs both the glass flag and Windows 7 or newer.
            if (IsGlassEnabled && Utilities.IsOSWindows7OrNewer)
            {
                EnableBlurBehindWindow();
            }
        }

        /// <summary>
        /// Disposes object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After disposal the finalizer has nothing left to free.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The region is a GDI handle the garbage collector does not free, so it is deleted
                // on both the Dispose and finalizer paths. Zeroing it and the disposed flag make
                // repeated calls do nothing.
                if (lastRegion != IntPtr.Zero)
                {
                    NativeMethods.DeleteObject(lastRegion);
                }

                lastRegion = IntPtr.Zero;

                disposed = true;
            }
        }

        /// <summary>
        /// Frees a region still held when Dispose was never called.
        /// </summary>
        ~ChromeHelper()
        {
            Dispose(false);
        }
    }
}
