namespace Framework
{
    /// <summary>
    /// Which conference button the call control bar shows for a call: none, the button with the
    /// menu of calls to conference, or the single button that joins the call to the running
    /// conference. The call control bar names the same three values after what it draws.
    /// </summary>
    public enum ConferenceButtonType
    {
        None,
        MultiChoice,
        SingleAction,
        NotDisplay = None,
        InitiateConference = MultiChoice,
        conferenceMenu = MultiChoice,
        JoinConference = SingleAction
    }
}
