/*
 * Declares what a call control bar exposes, grouped as window lifetime, call-state display,
 * incoming-call pop-ups, timer callbacks and video display. Apart from MyConversation, every
 * member returns void or bool, so callers change the bar by invoking the method for the new state
 * and read back only flags.
 */
using System;

namespace Framework {
  /// <summary>
  /// The bar docked to a conversation window that carries the call controls, the incoming-call
  /// pop-ups and the video controls. The state change handler and the timer utility drive it.
  /// </summary>
  public interface ICallControlBar {
    IConversation MyConversation { get; set; }

    bool IsCallControlBarLoaded { get; }

    bool IsCallControlBarClosed { get; }

    bool NeedResetVideoControl { get; set; }

    /// <summary>
    /// Read-only through this interface, so only the implementation decides when a renegotiation
    /// attempt counts as performed.
    /// </summary>
    bool VideoRenegotiationAttemptPerformed { get; }

    //window
    void CheckAndInitializeCallControlPane();

    void ShowCallControlBarWindow();

    void CloseCallControlBarWindow();

    void HandleWindowCloseEvent();

    bool KeepConversationWindowOpen();

    void UpdateNativeWindowHandle();

    bool IsConversationChildWindowOpened();

    void dispose();

    //call states
    void HandleMakingCallState(string contactName, ConversationStateReasonText reason);

    void updateCallControlPaneToConnected();

    void updateCallControlPaneToHeld();

    void updateCallControlPaneToIdleWithInfo(string info);

    void updateControlPaneToIdle();

    void updateControlPaneToIdleWithRetryInfo(string info);

    void UpdateMidCallButtonsInConnectedState();

    void UpdateServicesIcons();

    void UpdateMuteIcon();

    //incoming-call pop-ups
    void createPopUp(string contactName, int heightFactor);

    void UpdatePopup(string contactName);

    void ReplacePopUp(int heightFactor);

    void HidePopUp();

    void HidePopUpAndDispose();

    //timers (CCBarTimerUtility)
    void timer_Tick();

    void holdDurationTimer_Tick();

    /// <summary>
    /// Unlike the other tick methods this one has the EventHandler signature, so it can be
    /// subscribed directly to a timer's Tick event; the others take no arguments and are called by
    /// whoever owns their timers.
    /// </summary>
    void posMonitorTimer_Tick(object sender, EventArgs e);

    void closeWindowTimer_Tick();

    void refreshCCbarFailedStateTimer_Tick();

    //video
    void CollapseVideoPortion(bool force = true);

    void CleanupVideoControlInErrorCases();

    void ShowVideoWarningMsg(string msg);

    void UpdateCCBarVideoButtonIcon();

    void UpdateCCBarRenegotiateVideoButtonIcon();

    void UpdateVideoBarToAcceptState();

    void UpdateVideoBarToNoVideoState();

    void UpdateVideoDisplay();

    void UpdateVideoPauseResumeIcon();

    void UpdateVideoWindowSize();
  }
}
