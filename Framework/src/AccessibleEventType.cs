namespace Framework
{
    /// <summary>
    /// The WinEvent constants (winuser.h) the client event listener hooks.
    /// </summary>
    public enum AccessibleEventType
    {
        EVENT_SYSTEM_SOUND = 0x0001,
        EVENT_SYSTEM_MENUPOPUPSTART = 0x0006,
        EVENT_SYSTEM_MENUPOPUPEND = 0x0007,
        EVENT_SYSTEM_MOVESIZESTART = 0x000A,
        EVENT_SYSTEM_MOVESIZEEND = 0x000B,
        EVENT_MAX = 0x7FFFFFFF
    }
}
