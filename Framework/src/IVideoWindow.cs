namespace Framework {
  /// <summary>
  /// The window that shows a conversation's video above its call control bar.
  /// </summary>
  public interface IVideoWindow {
  }
}
