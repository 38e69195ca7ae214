namespace Framework
{
    /// <summary>
    /// Why a provider could not be enabled; the preferred device manager falls back to shared
    /// control on the last two.
    /// </summary>
    public enum ProviderEnableError
    {
        None,
        ExtensionInUse,
        NoAudioDevices
    }
}
