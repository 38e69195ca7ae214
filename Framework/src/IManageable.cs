namespace Framework {
  /// <summary>
  /// This interface is for classes that have state, specifically a list of enabled, and a list of disabled states these
  /// classes have.  These states are to be managed by the phonemanager
  /// </summary>
  public interface IManageable {
    /// <summary>
    /// Enable and Disable return whether the state change succeeded. Initialize sets things up
    /// before the first use.
    /// </summary>
    bool Enable();
    bool Disable();
    void Initialize();
  }
}
