namespace Framework
{
    /// <summary>
    /// The line of a CS1000 set a call is on.
    /// </summary>
    public enum CS1KLineType
    {
        Primary,
        Transfer,
        CallWait
    }
}
