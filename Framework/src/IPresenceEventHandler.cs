namespace Framework {
  /// <summary>
  /// This interface was created to tag ONE-X/EWS as STC(Second Tier Client)
  /// </summary>
  public interface IPresenceEventHandler {
    /// <summary>
    /// Sets presence to busy while on the phone. RestorePresenceToPreCallState must be called after
    /// the call to undo it.
    /// </summary>
    void PublishPresenceBusyOnThePhone();
    void RestorePresenceToPreCallState();
  }
}
