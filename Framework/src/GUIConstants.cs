using System.Windows;
using System.Windows.Media;

namespace Framework
{
    /// <summary>
    /// The font of the text the client builds in code (call control bar, menus, toasts).
    /// </summary>
    public static class GUIConstants
    {
        public static readonly FontStyle FontStyle = FontStyles.Normal;

        public static readonly FontFamily FontFamily = new FontFamily("Segoe UI");
    }
}
