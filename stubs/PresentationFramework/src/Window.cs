// Part of the stand-in for WPF's PresentationFramework (see MessageBox.cs): the element types as
// names only.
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
    public class Control : FrameworkElement { }

    public class UserControl : Control { }

    public class Page : FrameworkElement { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
