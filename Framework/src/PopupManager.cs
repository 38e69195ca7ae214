/*
 * Shows WPF message boxes (error, warning, info, and a dialog that returns the clicked button)
 * under one title fixed at construction, and logs each box before it opens and after it closes.
 * Overloads that take an owner window make it topmost while the box is open, so the box comes up
 * in front, and then restore its earlier Topmost value. Only the two error methods that take an
 * owner catch exceptions; they log them and keep going, and rethrow only OutOfMemoryException.
 * Clean uses user32 calls to close any open dialogs that have a given window title.
 */
using System;
namespace Framework
{
	public class PopupManager : IPopupManager
	{
		/// <summary>
		/// Title for every box this instance shows; Clean takes its own title argument instead of
		/// reading this field.
		/// </summary>
		private string messageBoxTitle;

		private const string LOGTAG = "PopupManager: ";

		public PopupManager(string messageBoxTitle)
		{
			this.messageBoxTitle = messageBoxTitle;
		}

		/// <summary>
		/// Closes a modal dialog by its window handle; Clean passes zero as the dialog's result.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool EndDialog(System.IntPtr hDlg, System.IntPtr nResult);

		/// <summary>
		/// With a null class name this matches a top-level window only by its exact title, and
		/// returns IntPtr.Zero when none matches.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

		public void ShowErrorMsg(System.Windows.Window owner, string msg)
		{
			try
			{
				Logger.Debug("PopupManager: ShowErrorMsg: " + msg);
				if (owner != null)
				{
					System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
					System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Exclamation;
					// Kept so the owner's own Topmost setting comes back once the box has been
					// dismissed.
					bool topmost = owner.Topmost;
					owner.Topmost = true;
					System.Windows.MessageBox.Show(owner, msg, messageBoxTitle, button, icon);
					owner.Topmost = topmost;
				}
				else
				{
					System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
					System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Exclamation;
					System.Windows.MessageBox.Show(msg, messageBoxTitle, button, icon);
				}
				Logger.Debug("PopupManager: ShowErrorMsg:Cleared " + msg);
			}
			catch (System.OutOfMemoryException)
			{
				// Out-of-memory is passed up, while any other failure is only logged, so the
				// caller cannot tell whether the box was shown.
				throw;
			}
			catch (System.Exception ex)
			{
				Logger.Debug("PopupManager: ShowErrorMsg: Exception ", ex);
			}
		}

		public System.Windows.MessageBoxResult ShowErrorMsgDialog(System.Windows.Window owner, string msg, System.Windows.MessageBoxButton buttonType)
		{
			Logger.Debug("PopupManager: ShowErrorMsgDialog: " + msg);
			System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.None;
			try
			{
				// Default if Show throws: a YesNo caller then gets No, and any other button type
				// gets None, so a failed dialog never reads as Yes or OK.
				if (buttonType == System.Windows.MessageBoxButton.YesNo)
				{
					result = System.Windows.MessageBoxResult.No;
				}
				if (owner != null)
				{
					System.Windows.MessageBoxButton button = buttonType;
					System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Exclamation;
					bool topmost = owner.Topmost;
					owner.Topmost = true;
					result = System.Windows.MessageBox.Show(owner, msg, messageBoxTitle, button, icon);
					owner.Topmost = topmost;
				}
				else
				{
					System.Windows.MessageBoxButton button = buttonType;
					System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Exclamation;
					result = System.Windows.MessageBox.Show(msg, messageBoxTitle, button, icon);
				}
				Logger.Debug("PopupManager: ShowErrorMsgDialog: " + msg + " " + result.ToString());
			}
			catch (System.OutOfMemoryException)
			{
				throw;
			}
			catch (System.Exception ex)
			{
				Logger.Debug("PopupManager: ShowErrorMsgDialog failed: " + msg, ex);
			}
			// The button the user clicked, or the default chosen above if showing the box failed.
			return result;
		}

		public void ShowInfoMsg(System.Windows.Window owner, string msg)
		{
			Logger.Debug("PopupManager: ShowInfoMsg: " + msg);
			if (owner != null)
			{
				System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
				System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Asterisk;
				bool topmost = owner.Topmost;
				owner.Topmost = true;
				System.Windows.MessageBox.Show(owner, msg, messageBoxTitle, button, icon);
				owner.Topmost = topmost;
			}
			else
			{
				System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
				System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Asterisk;
				System.Windows.MessageBox.Show(msg, messageBoxTitle, button, icon);
			}
			Logger.Debug("PopupManager: ShowInfoMsg:Cleared " + msg);
		}

		/// <summary>
		/// Has no owner and no try/catch, so exceptions from Show reach the caller.
		/// </summary>
		public void ShowErrorMsg(string msg)
		{
			Logger.Debug("PopupManager: ShowErrorMsg: " + msg);
			System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
			System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Exclamation;
			System.Windows.MessageBox.Show(msg, messageBoxTitle, button, icon);
			Logger.Debug("PopupManager: ShowErrorMsg.Cleared: " + msg);
		}

		public void ShowWarningMsg(System.Windows.Window owner, string msg)
		{
			Logger.Debug("PopupManager: ShowWarnMsg: " + msg);
			if (owner != null)
			{
				System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
				System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Asterisk;
				bool topmost = owner.Topmost;
				owner.Topmost = true;
				System.Windows.MessageBox.Show(owner, msg, messageBoxTitle, button, icon);
				owner.Topmost = topmost;
			}
			else
			{
				System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
				System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Asterisk;
				System.Windows.MessageBox.Show(msg, messageBoxTitle, button, icon);
			}
			Logger.Debug("PopupManager: ShowWarnMsg:Cleared " + msg);
		}

		public void Clean(string mBoxTitle)
		{
			Logger.UpdateLogFile("PopupManager: cleanup existing Message box.");
			System.IntPtr lastWindow = System.IntPtr.Zero;
			// Finds and closes windows with this title one at a time. For example, with two boxes
			// titled T: handle A is found and ended, the next search finds B, which is ended, and
			// the search after that returns zero, so the loop stops.
			System.IntPtr hWnd = PopupManager.FindWindow(null, mBoxTitle);
			// Also stops if the same handle comes back, meaning EndDialog did not close it;
			// without this check the loop would never end.
			while (hWnd != System.IntPtr.Zero && hWnd != lastWindow)
			{
				lastWindow = hWnd;
				PopupManager.EndDialog(hWnd, System.IntPtr.Zero);
				hWnd = PopupManager.FindWindow(null, mBoxTitle);
			}
		}
	}
}
