/*
 * Locates a top-level window through the user32 FindWindow API by exact window title, with no
 * class name. The lookup returns IntPtr.Zero when no window matches or the call throws.
 * Out-of-memory errors are rethrown after a debug assertion, and other errors are logged and
 * swallowed. The constructor stores the client manager and creates a popup manager for later use.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
using Framework;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncAddin
{
    class LyncProcessManager
    {
        const string LOGTAG = "LyncProcessManager: ";

        private LyncClientManager myLyncClientManager;

        private PopupManager popupManager;

        internal LyncProcessManager(LyncClientManager lyncClientManager)
        {
            this.myLyncClientManager = lyncClientManager;

            this.popupManager = new PopupManager("Galdevia Microsoft Lync Integration");
        }

        /// <summary>
        /// Get Lync main window handle by FindWindow 
        /// </summary>
        /// <returns> Lync main window handle</returns>
        internal IntPtr GetLyncWindowHandle()
        {
            IntPtr lyncHandle = IntPtr.Zero;
            try
            {
                // FindWindow compares the whole title, so a window whose title differs in any
                // character, including whitespace, is not found and IntPtr.Zero is returned.
                lyncHandle = FindWindow(null, "Microsoft Lync          ");
            }
            catch (OutOfMemoryException)
            {
                System.Diagnostics.Debug.Fail("LyncProcessManager: GetLyncWindowHandle", "OutOfMemoryException");
                throw;
            }
            catch (System.Exception ex)
            {
                // The error is only logged at debug level, and callers see the same zero handle as
                // for a window that was not found.
                Logger.Debug(LOGTAG + " GetLyncWindowHandle error " + ex.Message);
                lyncHandle = IntPtr.Zero;
            }
            return lyncHandle;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    }
}
