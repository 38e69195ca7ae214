/*
 * Declares handling of outside requests: URL checks and dispatch, placing calls or conference
 * calls with requested DTMF, and connect and disconnect notices.
 */
using Framework;

namespace Framework {
  public interface IExtRequestManager : IManageable {
    void NotifyConnect(string sessionId, Tel called);
    void NotifyDisconnect(string sessionId, Tel called);
    void MakeCall(string calledParty);
    void MakeConferenceCall(string calledParty, string requestedDtmf);
    bool IsSupportedURL(string url);
    void HandleURL(string url);
  }
}
