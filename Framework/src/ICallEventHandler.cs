namespace Framework {
  /// <summary>
  /// Receives the call events the providers report.
  /// </summary>
  public interface ICallEventHandler {
    void HandleCallEvent(AbstractEventArgs e);
  }
}
