using System;
using System.Windows;

namespace Framework {
  /// <summary>
  /// The options pane docked to the client's main window: it shows the mode (computer, phone,
  /// telecommuter), call forwarding and progress, and the phone button beside a contact.
  /// </summary>
  public interface IUserOptionsPane {
    IntPtr OptionPaneHandle { get; }

    void enable(string mode);

    void disable();

    void hide();

    bool IsMocOrAddinAtTop();

    void SwitchMode(string mode, bool allowSameProvider);

    void UpdateOptionPane(string mode);

    void UpdateOptionPaneForSetCallFwd(string mode);

    void EnableCallForwardButton(string mode, bool enable);

    void UpdateOptionPaneToInProgress(string progressMsg, bool bNeedRebuild);

    /// <summary>
    /// Shows the phone button at the contact's position in the contact list.
    /// </summary>
    void ShowPhoneNumberListButton(Rect contactPos, Rect contactListPos, IContact contact);

    void HidePhoneNumberListButton();
  }
}
