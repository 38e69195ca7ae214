namespace Framework {
  /// <summary>
  /// A transfer from one conversation to another, running until both sides are done.
  /// </summary>
  public interface ITransfer {
    /// <summary>
    /// Tells the transfer that one of its conversations has gone away.
    /// </summary>
    void callDisconnected(IConversation disconnectedConversation);

    void CleanUp();
  }
}
