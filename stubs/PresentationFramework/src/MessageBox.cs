// Stands in for WPF's PresentationFramework where WPF is missing (Mono, in the tests): only the
// types the program's classes name in signatures and type initializers, so that those classes load
// and their non-UI paths run. Nothing here draws. MessageBox.Show writes the message to standard
// error and answers as a user who presses the first button would.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, YesNo = 4 }

    public enum MessageBoxImage { Exclamation = 48, Warning = 48, Asterisk = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine("MessageBox [" + caption + "]: " + messageBoxText);
            return button == MessageBoxButton.YesNo ? MessageBoxResult.Yes : MessageBoxResult.OK;
        }
    }
}
