namespace Framework {
  /// <summary>
  /// Sets, cancels and reads call forwarding through the preferred provider; the provider reports
  /// its forwarding events back through HandleCallForwardingEvent.
  /// </summary>
  public interface ICallForwardingManager : IManageable {
    void HandleCallForwardingEvent(CallForwardingEventArgs e);

    Tel SparkForwardedNumber { get; set; }

    bool CallForwardingEnabled { get; set; }

    bool CallForwardingAvailable { get; set; }

    bool CallForwardingTimerEnabled { get; }

    void CallForwardingStopTimer();

    string SetCallForward(string forwardHref, Tel forwardingUri);

    void CancelCallForward(string forwardsHref);

    string GetSparkCallForwarding();

    string GetRESTCallForwarding();

    StringStringDictionary GetCallForwarding(string forwardsHref);
  }
}
