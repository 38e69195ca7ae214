/*
 * Declares one call session as the conversation manager sees it. It holds the state and session
 * ids, the called number and participants, the linked client window and call control bar, video
 * settings, and flags used while holding, transferring or re-adding participants. Call events
 * arrive through HandleCallEvent, while provider outage and restore, mode switching and video
 * changes each have their own handler. The client window's geometry is held as plain int
 * properties beside its window handle.
 */
using System.Collections.Generic;
using System.Windows;

namespace Framework {
  public interface IConversation {
    string State { get; set; }
    string SessionID { get; set; }
    /// <summary>
    /// Kept separate from SessionID, and IConversationManager can look a conversation up by either
    /// of the two ids.
    /// </summary>
    string DisconnectedSessionID { get; set; }
    ConversationStateReasonText SpecialReason { get; set; }
    Tel Called { get; }
    string CalledPhoneType { get; set; }
    ICallControlBar CallControlBar {get;}
    
    VideoControlModel VideoControlViewModel{ get; set; }
    ContactDictionary Participants { get; set; }
    bool HasIMSession { get; set; }
    void SetIMSession();
    void ClearIMSession();
    bool HasConnectionURI(string key);  
    void HandleWindowCloseEvent();

    void HandleEndCallRequestedWhileHeld();

    void HandleCallEvent(CallEventArgs e);
    bool Equals(ContactDictionary contacts);
    void HandleProviderOutofService();
    void HandleProviderRestore();
    

    void HandleSwitchingMode();
    void HandleVideoStateChange(bool videoEnabled);
    bool KeepConversationWindowOpen();
    bool IsClientConversationWindowStillExist();
    bool IsClientConversationWindowInMinMaxState();

    int ClientConversationWindowHWND { get; }
    int ClientConversationWindowTop { get; set; }
    int ClientConversationWindowLeft { get; set; }
    int ClientConversationWindowHeight { get; set; }
    int ClientConversationWindowWidth { get; set; }
    bool ClientConversationWindowIsNull { get; }
    void CreateConversationWindow();
    void CloseClientConversationWindow();
    void SetClientConversationWindowToNull();

    //THIS bool refers to the conferance with yourself(local) or with other(remote)
    bool IsRemoteSession { get; set; }

    bool RespondToMOCWindowDestroiedInProcess { get; set; }
    void AddConferenceParticipant(IContact participant);
    void MoveToThisWindow(IConversation conversation);
    void RemoveParticipant(AddinURI uri);
    void RemoveParticipant(IContact participant);
    void AddParticipant(IContact participant);
    void UpdateContactForCallButton(IContact contact);
    bool VideoCallFromPersona { get; set; }

    bool ForceHoldUnholdRequest
    {
      get;
      set;
    }

    bool ForceHoldUnholdSent
    {
      get;
      set;
    }

    AddinConversation.CallingDirection CallDirection
    {
      get;
      set;
    }

    bool IsThisCallEC500 { set; get; }

    bool FinishCheckingForEC500 { set; get; }

    bool XClickClosing { get; set; }

    /// <summary>
    /// A string-to-string map with its own setter, next to helper methods that reset it, add a key
    /// and test for one.
    /// </summary>
    Dictionary<string, string> ReaddedParticipants { get; set; }

    void ResetReaddedParticipantList();
    void AddParticipantToReaddedList(string tempContactPlaceholder);
    bool HasParticipantAlreadyBeenReadded(string tempContactPlaceholder);
    bool CheckIMSession();
    CS1KLineType LineType { get; set; }
  }
}
