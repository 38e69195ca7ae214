using System.Windows;

namespace Framework {
  /// <summary>
  /// The window that shows a conversation's video above its call control bar. The window members
  /// (Show, Hide, IsVisible, ...) are the ones every WPF Window has.
  /// </summary>
  public interface IVideoWindow {
    VideoControlModel VideoControlViewModel { get; }

    Visibility VideoWindowTextVisibility { get; set; }

    void AddVideoUserControl();

    void RemoveVideoUserControl();

    void SetVideoWindowSize(double height, double width);

    void SetVideoWindowLocation(double left, double top);

    void SetVideoControlSizeWhenResizingConversation(double height, double width);

    Visibility Visibility { get; set; }

    bool IsVisible { get; }

    bool IsLoaded { get; }

    void Show();

    void Hide();
  }
}
