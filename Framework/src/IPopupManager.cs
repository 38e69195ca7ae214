/*
 * Declares message box display for info, warning and error text, with or without an owner Window,
 * plus a dialog whose buttons the caller picks and which returns MessageBoxResult.
 */
using System.Windows;

namespace Framework {
  public interface IPopupManager {
    void ShowInfoMsg(Window owner, string msg);
    void ShowErrorMsg(Window owner, string msg);
    void ShowErrorMsg(string msg);
    void ShowWarningMsg(Window owner, string msg);
    MessageBoxResult ShowErrorMsgDialog(Window owner, string msg, MessageBoxButton buttonType);
    void Clean(string mBoxTitle);
  }
}
