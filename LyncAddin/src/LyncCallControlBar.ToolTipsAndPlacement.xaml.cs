/*
 * Holds the parts of the call control bar window that compute tooltip text on demand and keep the
 * window's size and position in step with the native conversation window and the video pane.
 * Heights coming from the conversation window are in device pixels, so they are divided by the
 * visual's device transform (M22) before being combined with WPF sizes; widths going out are
 * multiplied by M11. The resize handlers recompute the video grid height and then move the dial
 * pad, video window, pane border and blur window to match. The placement methods pull the window
 * back inside the screen area when it lies partly outside.
 */
using System;
using Framework;
using System.Timers;
using System.Windows;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using Microsoft.Lync.Model.Conversation.AudioVideo;

namespace LyncAddin
{
    /// <summary>
    /// Interaction logic for LyncCallControlBar.xaml
    /// </summary>
    public partial class LyncCallControlBar : Window, ICallControlBar
    {
        /// <summary>
        /// Text comes from the video model and depends on whether the button is enabled at the time
        /// ToString is called.
        /// </summary>
        private class CCBarVideoButtonToolTip
        {
            private VideoControlModel model;
            private UIElement videoButton;

            public CCBarVideoButtonToolTip(VideoControlModel model, UIElement videoButton)
            {
                this.model = model;
                this.videoButton = videoButton;
            }

            public override string ToString()
            {
                if (model == null)
                    return string.Empty;

                return model.CCBarInactiveVideoButtonToolTip(videoButton.IsEnabled);
            }
        }

        /// <summary>
        /// The text is built in ToString, so it reflects the conversation contact when the tooltip
        /// asks for it rather than when this object was created.
        /// </summary>
        private class CallButtonToolTip
        {
            private LyncCallControlBar ccBar;

            public CallButtonToolTip(LyncCallControlBar ccBar)
            {
                this.ccBar = ccBar;
            }

            public override string ToString()
            {
                IContact conversationWindowContact = ccBar.findConversationContactForCallButton();
                if (conversationWindowContact == null)
                {
                    return ccBar.myLanguageManager.GetDisplayText("String_NoCall_CallButtonLabel");
                }

                // The no-call label is shown when all four telephone URIs are empty. Any single
                // number is enough for the make-call tip.
                if (AddinURI.IsNullOrEmpty(conversationWindowContact.WorkTelUri) &&
                    AddinURI.IsNullOrEmpty(conversationWindowContact.HomeTelUri) &&
                    AddinURI.IsNullOrEmpty(conversationWindowContact.MobileTelUri) &&
                    AddinURI.IsNullOrEmpty(conversationWindowContact.OtherTelUri))
                {
                    return ccBar.myLanguageManager.GetDisplayText("String_NoCall_CallButtonLabel");
                }

                return ccBar.myLanguageManager.GetDisplayText("String_MakeCallTip");
            }
        }

        private class VideoCallButtonToolTip
        {
            private LyncCallControlBar ccBar;

            public VideoCallButtonToolTip(LyncCallControlBar ccBar)
            {
                this.ccBar = ccBar;
            }

            public override string ToString()
            {
                IContact conversationWindowContact = ccBar.findConversationContactForCallButton();
                // Only the presence of a contact decides the text; its phone numbers are not
                // checked here.
                if (conversationWindowContact == null) return ccBar.myLanguageManager.GetDisplayText("String_VideoCallNotAvailable");
                return ccBar.myLanguageManager.GetDisplayText("String_VideoStartFromIM");
            }
        }

        /// <summary>
        /// Field order and types follow the Win32 FLASHWINFO layout used by FlashWindowEx. cbSize
        /// must hold the structure's size for the call to accept it.
        /// </summary>
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        public enum FlashMode : int
        {
            FLASHW_STOP = 0,
            FLASHW_CAPTION = 1,
            FLASHW_TRAY = 2,
            FLASHW_ALL = 3,
            FLASHW_TIMER = 4,
            /// <summary>
            /// These are the Win32 FLASHW_* flag values: ALL is CAPTION|TRAY (1|2), and TIMERNOFG
            /// is TIMER|8.
            /// </summary>
            FLASHW_TIMERNOFG = 12,
            DEFAULT = FLASHW_ALL,
        }

        private void HandleAddinWindowResizingVertically(Point point)
        {
            // The 5 is added to the pointer's Y before clamping. A result of zero or less leaves
            // the window unchanged.
            double height = point.Y +5;
            var m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            if (height > 0)
            {
                if (height >= this.MinHeight)
                {
                    this.Height = height;
                }
                else
                {
                    this.Height = this.MinHeight;
                }
               
                // The video grid gets whatever height is left after the conversation area and pane
                // offset. For example, at 150% scaling M22 is 1.5, so 600 device pixels become
                // 400; with Height 700 and PaneOffset 30, the grid gets 270.
                VideoGrid.Height = new GridLength(this.Height - myConversation.ClientConversationWindowHeight / m.M22  - windowHelper.PaneOffset);

                //if moving the bottom edge
                myDialPadManager.MoveDialPad(this.Top, this.Left, (this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value));

                if (myVideoWindow != null)
                {
                    // Both sizes subtract the left and right resize borders from the window width.
                    myVideoWindow.SetVideoWindowSize(VideoGrid.ActualHeight,
                        this.Width - (2 * SystemParameters.ResizeFrameVerticalBorderWidth));

                    //Move Video Control in the Window to the Right position when conversation is being resized
                    myVideoWindow.SetVideoControlSizeWhenResizingConversation(VideoGrid.ActualHeight,
                        this.ActualWidth - (2 * SystemParameters.ResizeFrameVerticalBorderWidth));
                }

                windowHelper.SetPaneBorderHeight();
                windowHelper.UpdateBlurWindow();
            }
        }

        /// <summary>
        /// Handles the addin window resizing grip interaction. Only available when video window shows.
        /// </summary>
        private void HandleAddinWindowResizingGrip()
        {
            var m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // Nothing happens unless the video window exists and is visible.
            if (myVideoWindow != null && myVideoWindow.IsVisible)
            {
                //update the width
                myConversation.NativeConversationWindow.Resize((int)(this.Width * m.M11), myConversation.NativeConversationWindow.Height);

                //Retains the conversation window height upon resizing Lync window
                VideoGrid.Height = new GridLength(this.Height - myConversation.ClientConversationWindowHeight / m.M22 - windowHelper.PaneOffset);

                myDialPadManager.MoveDialPad(this.Top, this.Left, (this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value));

                myVideoWindow.SetVideoWindowSize(VideoGrid.ActualHeight,
                    this.Width - (2 * SystemParameters.ResizeFrameVerticalBorderWidth));

                //Move Video Control in the Window to the Right position when conversation is being resized
                myVideoWindow.SetVideoControlSizeWhenResizingConversation(VideoGrid.ActualHeight,
                    this.ActualWidth - (2 * SystemParameters.ResizeFrameVerticalBorderWidth));

                windowHelper.SetPaneBorderHeight();

                // The window height is rebuilt from its parts so that it matches the grid height
                // just set. The pane border is updated before this and the blur window after.
                this.Height = (myConversation.ClientConversationWindowHeight / m.M22 + windowHelper.PaneOffset + VideoGrid.Height.Value);
                windowHelper.UpdateBlurWindow();
            }
        }

        /// <summary>
        /// Calculates the min window height.
        /// </summary>
        /// <returns></returns>
        private double CalcualteMinWindowHeight()
        {
            // With no video window, the method returns 0.
            double minWindowHeight = 0;
            var m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

            if (myVideoWindow != null)
            {
                //Video window is popupped
                if (myVideoWindow.IsVisible)
                {
                    double videoHeight = 0;
                    if (myVideoWindow.VideoControlViewModel.BigPreview)
                    {
                        // The minimum video height is the minimum inner width divided by the
                        // aspect ratio of whichever stream is shown large. For example, MinWidth
                        // 400, borders 4 each, and ratio 1.6 give 392 / 1.6 = 245.
                        videoHeight = (MinWidth - 2* SystemParameters.ResizeFrameVerticalBorderWidth) / myVideoWindow.VideoControlViewModel.LocalAspectRatio;
                    }
                    else
                    {
                        videoHeight = (MinWidth - 2 * SystemParameters.ResizeFrameVerticalBorderWidth) / myVideoWindow.VideoControlViewModel.RemoteAspectRatio;
                    }

                    // A positive grid height below that value replaces it, so a grid already at
                    // 200 gives 200 instead of 245.
                    if (VideoGrid.Height.Value > 0)
                    {
                        if (VideoGrid.Height.Value < videoHeight)
                        {
                            videoHeight = VideoGrid.Height.Value;
                        }
                    }

                    minWindowHeight = videoHeight + windowHelper.PaneOffset + myConversation.ClientConversationWindowHeight / m.M22;
                }
                else
                {
                    minWindowHeight = windowHelper.PaneOffset + myConversation.ClientConversationWindowHeight / m.M22;
                }
            }

            return minWindowHeight;
        }


        private void ValidateWindowPosition()
        {
            // Maximized and minimized windows are not checked.
            if (WindowState != System.Windows.WindowState.Normal)
                return;
            if (IsWindowInWorkArea() == false)
                PlaceWindowInWorkArea();
        }

        private bool IsWindowInWorkArea()
        {
            // Left, top and width come from the virtual screen, while the height comes from the
            // work area. The checks below compare the window's bottom edge against that height
            // directly.
            Rect desktop = new System.Windows.Rect(
                    SystemParameters.VirtualScreenLeft, 
                    SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, 
                    SystemParameters.WorkArea.Height);
            if (this.Top < desktop.Top)
                return (false);
            // For example, with Top 700, Height 200 and a work-area height of 860, the bottom edge
            // 900 exceeds the limit, so the window counts as outside.
            if ((this.Top + this.Height) > desktop.Height)
                return (false);
            if (this.Left < desktop.Left)
                return (false);
            if ((this.Left + this.ActualWidth) > desktop.Right)
                return (false);
            return (true);
        }

        private void PlaceWindowInWorkArea()
        {
            // The flag stays set while Top and Left are changed. Once it is cleared, the
            // location-changed handler runs once explicitly with null arguments.
            DraggingConversationWindow = true;

            Rect desktop = new System.Windows.Rect(
                        SystemParameters.VirtualScreenLeft,
                        SystemParameters.VirtualScreenTop,
                        SystemParameters.VirtualScreenWidth, 
                        SystemParameters.WorkArea.Height);
            if (this.Top < desktop.Top)
                this.Top = desktop.Top;
            else if (this.Top + this.Height > desktop.Height)
                this.Top = desktop.Height - this.Height;
            
            if (this.Left < desktop.Left)
                this.Left = desktop.Left;
            else if (this.Left + this.ActualWidth > desktop.Right)
                this.Left = desktop.Right - this.ActualWidth;

            DraggingConversationWindow = false;
            CallControlBar_LocationChanged(null, null);
        }
    }
}
