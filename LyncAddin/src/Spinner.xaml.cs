/*
 * Code-behind for a spinner control that runs its "spinner" storyboard only while the control is
 * loaded and visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace LyncAddin
{
	/// <summary>
	/// Interaction logic for Spinner.xaml
	/// </summary>
	public partial class Spinner : UserControl
	{
		public Spinner()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Runs on every visibility change: the storyboard starts when the control is loaded and
        /// visible, and is stopped in every other case.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Media.Animation.Storyboard sb = this.FindResource("spinner") as System.Windows.Media.Animation.Storyboard;
            if (this.IsLoaded && this.IsVisible)
            {
                sb.Begin();
            }
            else
            {
                sb.Stop();
            }
        }
	}
}
