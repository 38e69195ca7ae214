/*
 * Declares the coordinator for all conversations. It tracks the active conversation, conference
 * and transfer, and finds conversations by session id, disconnected session id, called number,
 * contacts or window handle. It also turns UI commands such as make, answer, hold, retrieve, end,
 * transfer, redirect and ignore into operations on a given IConversation. Provider outage and
 * restore and video state changes are declared both here and on IConversation.
 */
using System;
using System.Collections.Generic;

namespace Framework {
  public interface IConversationManager : IManageable {
    IConversation ActiveConversation { get; }
    IConference ActiveConference { get; set; }
    ITransfer ActiveTransfer { get; set; }
 
    string DelayedSessionId { get; set; }
    void UpdateActiveConversations(IConversation con, CallEventArgs e);
    
    bool CanInitiateNewCall();
    //Assumes the con state is dialtone
    bool CanInitiateThisCall(IConversation con);
    bool CanAcceptNewCall();
    IList<IConversation> GetConversationsInACall();
    IList<IConversation> GetConversationsInAnActiveCallState();
    IList<IConversation> GetConversationsInAlertingState();
    IList<IConversation> GetConversationsForServices();
    bool CompareConversationsWithNormalizedNumbers(Tel numberToCompare, bool isIncoming);
    IConversation FindConversationByCalled(Tel called);
    IConversation findAssociatedConversationbySessionID(string sessionID);
    IConversation FindAssociatedConversationbyDisconnectedSessionID(string sessionID);
    /// <summary>
    /// Given the same window handle, this lookup returns the call control bar and the next one
    /// returns the IConversation itself.
    /// </summary>
    ICallControlBar FindAssociatedConversationWindowbyWindowHandle(IntPtr hwd);
    IConversation FindAssociatedConversationByWindowHandle(IntPtr hwd);
    IConversation FindAssociatedConversationByCalled(Tel called);
    IConversation findAssociatedConversation(ContactDictionary contacts);
    IConversation findConversationForOneX(ContactDictionary contacts);
    bool IsAnyConversationInaCall();
    bool IsAnyConversationInActiveCallState();
    bool IsInAnotherCallWithThisContact(IConversation con, IContact contact);
    bool DisplayTransferButton(IConversation con);
    ConferenceButtonType DisplayConferenceButton(IConversation con);
    void RemoveConversation(IConversation con);
    
    // Provider Notifications
    void HandleServiceProviderOutofService();
    void HandleServiceProviderRestore();
    void HandleVideoStateChange(bool videoEnabled);

    // User Commands (UI)
    void MakeCall(IConversation con);
    void MakeVideoCall(IConversation con);
    void MakeCallFromContactCard(ContactDictionary contacts, string phoneType);
    void AnswerCall(IConversation con);
    void HoldCall(IConversation con);
    void RetrieveCall(IConversation con);
    void EndCall(IConversation con);
    void TransferCall(IConversation con, IConversation toCon);
    #region Extend Call
    void ExtendCall(IConversation conv);
    #endregion Extendsion Call
    void takeControlOfEC500Call(IConversation con);
    void JoinConference(IConversation conferencee);
    /// <summary>
    /// The two overloads differ in whether a leader conversation is named alongside the
    /// conferencee.
    /// </summary>
    void JoinConference(IConversation leaderCon, IConversation conferencee);
    void RedirectCall(IConversation con, Tel redirectedTel);
    void IngoreCall(IConversation con, int denialCode);

    IConversation createConversation(ContactDictionary contacts, string state, string destinationPhoneType);
    /// <summary>
    /// Takes the old conversation, the new number and state, a hold/unhold flag and the triggering
    /// event, and returns an IConversation for the moved session.
    /// </summary>
    IConversation TransferSessionIDToNewConversation(IConversation oldConversation, Tel newNumber, string newState,
                                                     bool forceHoldUnholdEvent, CallEventArgs e);
    void CreateIncomingConversation(CallEventArgs e, ContactDictionary contacts);
    /// <summary>
    /// Mark and Unmark are a pair around window creation, and
    /// IsConversationWaitingForWindowCreation reports the current mark.
    /// </summary>
    void MarkConversationWaitingForWindowCreation(IConversation con);
    void UnmarkConversationWaitingForWindowCreation(IConversation con);
    bool IsConversationWaitingForWindowCreation(IConversation con);
    bool IsConferenceConversation(string sessionID);

    bool ProviderInService { get; }
    bool SuppressCallEvents { get; }
    void HandleCallEventDuringDisable(AbstractEventArgs e);

    void UpdateSettingsPanel();
    IConversation FindAnExistingNonActiveConversationWithContacts(ContactDictionary contacts);
    void HandleActiveCallsOnRestart();

    //Video
    void DisableAnyActiveVideoCalls();
    void ShowVideoWarningMsg(string msg);
    void SetIMSessionOnAllSessions();

  }
}
