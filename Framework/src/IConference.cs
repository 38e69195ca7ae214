namespace Framework {
  /// <summary>
  /// A conference led by one conversation that others join; it handles the call and conference
  /// events of the conversations in it.
  /// </summary>
  public interface IConference {
    bool ConferenceEnded { get; set; }

    IConversation LeaderConversation { get; set; }

    void StartConference();

    void EndConference();

    void HoldConference();

    void UnholdConference();

    void AddToConference(IConversation conferencee);

    void HandleCallEvent(CallEventArgs e);

    void HandleConferenceEvent(ConferenceEventArgs e);

    bool IsConferenceConversation(string sessionId);

    bool IsLeaderConversation(IConversation con);

    void CleanUp();
  }
}
