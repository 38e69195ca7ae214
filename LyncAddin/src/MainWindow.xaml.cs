/*
 * A WPF window whose code-behind only loads the layout declared in its markup, adding no fields or
 * behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using Microsoft.Lync.Model.Conversation;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// Interaction logic for window1.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constants
        #endregion Constants
        #region Constructor
        public MainWindow()
        {
            // Builds the content declared in the window's XAML; without this call the window would
            // show nothing.
            InitializeComponent();
        }
        #endregion Constructor
    }
}
