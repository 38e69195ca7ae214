/*
 * A WPF window that hosts a conversation's video user control, which comes from a
 * VideoControlModel built in the constructor. It raises change notifications for the text and its
 * visibility. The control is added to wGrid only when the grid has a single child and the control
 * has no parent. Removal releases stream ownership, stops the PIP animation and clears the binding
 * context. The sizing methods set the window bounds, or fit the control into a region at the
 * model's local or remote aspect ratio, centring it with equal margins. When the native window
 * source is initialised, the PIP video returns to its default position and size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Framework;

namespace LyncAddin
{
    public partial class LyncVideoWindow : Window, IVideoWindow, INotifyPropertyChanged
    {
        #region Variables
        private Visibility videoWindowTextVisibility = Visibility.Collapsed;
        private string videoText = String.Empty;
        private VideoUserControl videoUserControl;
        private VideoControlModel videoModel;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Properties

        public Visibility VideoWindowTextVisibility
        {
            get { return this.videoWindowTextVisibility; }
            set
            {
                this.videoWindowTextVisibility = value;
                OnPropertyChanged("VideoWindowTextVisibility");
            }
        }

        public VideoControlModel VideoControlViewModel
        {
            get
            {
                return this.videoModel;
            }
        }

        /// <summary>
        /// A margin set while no control is hosted is only stored here; AddVideoUserControl does
        /// not apply it.
        /// </summary>
        private Thickness videoControlMargin;

        public Thickness VideoControlMargin
        {
            get 
            {
                return this.videoControlMargin; 
            }

            set
            {
                this.videoControlMargin = value;

                if (null != videoUserControl)
                {
                    videoUserControl.Margin = value;
                }
            }
        }

        public string VideoText
        {
            get 
            { 
                return this.videoText; 
            }

            set 
            { 
                this.videoText = value;
                OnPropertyChanged("VideoText");
            }
        }

        #endregion


        #region Constructor
        public LyncVideoWindow(
            IVideoManager myVideoManager,
            IConversation con,
            ILanguageManager myLanguageManager,
            IConfigurationDataManager configurationDataManager,
            IConversationManager conversationManager)
        {
            this.SourceInitialized += new EventHandler(LyncVideoWindow_SourceInitialized);

            // The model is created before InitializeComponent. The PIP reset is deferred to
            // SourceInitialized, after the window's native handle exists.
            videoModel = new VideoControlModel(myVideoManager,
                        con, myLanguageManager, configurationDataManager, conversationManager);
            InitializeComponent();
        }

        void LyncVideoWindow_SourceInitialized(object sender, EventArgs e)
        {
            // PIP Feature. Set PIP to default position & size
            this.ResetPIPToDefaultLocationSize();
        }

        #endregion

        #region Public Methods

        public void AddVideoUserControl()
        {
            // A count of one means the grid holds only its own child. The null-parent check keeps
            // a control that is already hosted elsewhere from being added, since WPF allows only
            // one parent.
            if (this.wGrid.Children.Count == 1 
                && null == videoModel.VideoControl.Parent)
            {
                this.videoUserControl = videoModel.VideoControl;
                this.wGrid.Children.Add(this.videoUserControl);

                this.videoUserControl.DataContext = this.videoModel;
            }
        }

        public void RemoveVideoUserControl()
        {
            if (null != this.videoUserControl)
            {
                // Stream ownership is released and the animation stopped before the control leaves
                // the grid. The DataContext is then cleared, so the detached control no longer
                // binds to the model.
                this.videoModel.OwnsVideoStream = false;
                this.videoUserControl.StopPipAnimation();
                this.wGrid.Children.Remove(this.videoUserControl);
                this.videoUserControl.DataContext = null;
                this.videoUserControl = null;
            }
        }

        public void SetVideoWindowSize(double height, double width)
        {
            // Zero or negative sizes are ignored, leaving the current size unchanged.
            if (height > 0 && width > 0)
            {
                this.Height = height;
                this.Width = width;
            }
        }

        public void SetVideoWindowLocation(double left, double top)
        {
            this.Left = left;
            this.Top = top;
        }

        public void SetVideoControlSizeToFillVideoWindow(double height, double width)
        {
            if (null != this.videoUserControl)
            {
                // Filling the window discards any letterbox margin left by a previous aspect-ratio
                // fit.
                this.videoUserControl.Margin = new Thickness(0);
                this.videoModel.SetVideoControlSize(height, width);
            }
        }

		public void SetVideoControlSizeWhenResizingConversation(double height, double width)
		{
			if (this.videoUserControl == null)
				return;

			double myAspectRatio = 0.0;
			// With the big preview shown, the local camera's ratio governs the fit; otherwise the
			// remote video's ratio does.
			if (this.VideoControlViewModel.BigPreview)
			{
				myAspectRatio = this.videoModel.LocalAspectRatio;
			}
			else
			{
				myAspectRatio = this.videoModel.RemoteAspectRatio;
			}

			// A region wider than the ratio is pillarboxed: at 800x300 with 16:9 (about 1.778),
			// 2.667 exceeds the ratio, so the width becomes 533.3 with 133.3 of margin on each
			// side.
			if (width / height - myAspectRatio > 0)
			{
				double newWidth = height * myAspectRatio;
				double xMarginSize = (width - newWidth) / 2;
				this.videoUserControl.Margin = new Thickness(xMarginSize, 0, xMarginSize, 0);
				this.videoModel.SetVideoControlSize(height, newWidth);
			}
			else if (width / height == myAspectRatio)
			{
				this.videoUserControl.Margin = new Thickness(0);
				this.videoModel.SetVideoControlSize(height, width);
			}
			else if (width / height - myAspectRatio < 0)
			{
				double newHeight = width / myAspectRatio;
				double yMarginSize = (height - newHeight) / 2;
				this.videoUserControl.Margin = new Thickness(0, yMarginSize, 0, yMarginSize);
				this.videoModel.SetVideoControlSize(newHeight, width);
			}
		}

        public void ResetPIPToDefaultLocationSize()
        {
            // Also invoked once from SourceInitialized when the window is first shown.
            videoModel.ResetPIPVideoDefaultPositionSize();
        }

        #endregion

    }
}
