/*
 * Holds P/Invoke declarations only, with no logic. The structs use sequential layout so they match
 * the native structures field by field. DWM_BLURBEHIND goes by ref to DwmEnableBlurBehindWindow,
 * with dwFlags naming which of its members count. A region from CreateRoundRectRgn is a GDI object
 * that DeleteObject has to release once it is no longer in use.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Framework
{
    /// <summary>
    /// The Win32 calls the window helpers make: themes and glass (uxtheme, dwmapi), regions
    /// (gdi32), window placement and system settings (user32).
    /// </summary>
    public static class NativeMethods
    {
        /// <summary> The members of DWM_BLURBEHIND that are set. </summary>
        [Flags]
        public enum DWM_BB
        {
            Enable = 0x00000001,
            BlurRegion = 0x00000002,
            TransitionMaximized = 0x00000004
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DWM_BLURBEHIND
        {
            public DWM_BB dwFlags;
            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, which keeps this layout in
            /// line with the native one.
            /// </summary>
            public bool fEnable;
            public IntPtr hRgnBlur;
            public bool fTransitionOnMaximized;
        }

        [DllImport("uxtheme.dll")]
        public static extern bool IsThemeActive();

        /// <summary>
        /// Fills buffers the caller allocates; each size argument is the capacity, in characters,
        /// of the StringBuilder before it.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int GetCurrentThemeName(StringBuilder pszThemeFileName, int dwMaxNameChars, StringBuilder pszColorBuff, int cchMaxColorChars, StringBuilder pszSizeBuff, int cchMaxSizeChars);

        /// <summary>
        /// Screen coordinates in pixels as GetWindowRect fills them; Right and Bottom are edges,
        /// not a width and a height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Returns an HRESULT; pfEnabled is meaningful only when that result is 0.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(out bool pfEnabled);

        [DllImport("dwmapi.dll")]
        public static extern int DwmEnableBlurBehindWindow(IntPtr hWnd, ref DWM_BLURBEHIND pBlurBehind);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2, int cx, int cy);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// SetLastError lets a false return be followed by Marshal.GetLastWin32Error for the cause.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SystemParametersInfo(int uiAction, bool uiParam, int pvParam, int fWinIni);
    }
}
