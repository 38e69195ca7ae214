using System;

namespace Framework {
  /// <summary>
  /// The chat client beside which the add-in runs: its sign-in state, its main window and the
  /// signed-in user.
  /// </summary>
  public interface IClientManager : IManageable {
    bool IsCommunicatorSignedOut { get; set; }

    bool IsClientSignBack();

    void HandleClientSignedOut();

    /// <summary>
    /// Opens a native conversation window with the given contact; the callback, when given, is
    /// called once the window has been created.
    /// </summary>
    void CreateConversationWindow(AddinURI sipUri, AsyncCallback callback);

    /// <summary>
    /// The user's availability as the client names it in lower case, e.g. "do not disturb".
    /// </summary>
    string ObtainMyAvailability();

    Tel ObtainMyPhoneNumber(PhoneNumberType type);

    int ClientWindowHWND { get; }

    double ClientWindowLeft { get; }

    double ClientWindowTop { get; }

    double ClientWindowWidth { get; }
  }
}
