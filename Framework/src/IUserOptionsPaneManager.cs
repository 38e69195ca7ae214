using System.Windows;

namespace Framework {
  /// <summary>
  /// Owns the options pane docked to the client's main window and passes mode and progress
  /// changes on to it.
  /// </summary>
  public interface IUserOptionsPaneManager : IManageable {
    Window GetUserOptionsPane();

    bool IsMocOrAddinAtTop();

    void SwitchMode(string mode, bool allowSameProvider = false);

    void updateOptionPane(string mode);

    void updateOptionPaneForSetCallFwd(string mode);

    void enableCallForwardButton(string mode, bool enable);

    void UpdateOptionPaneToInProgress(string progressMsg, bool bNeedRebuild);

    void hide();
  }
}
