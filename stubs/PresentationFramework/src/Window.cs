// Part of the stand-in for WPF's PresentationFramework (see MessageBox.cs): the types that the
// program's classes derive from or name in their signatures, as names only.
namespace System.Windows
{
    public class FrameworkElement { }

    public class Window : FrameworkElement { }

    public class Application
    {
        /// <summary>There is no running WPF application where this stands in.</summary>
        public static Application Current { get { return null; } }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
