namespace Framework {
  /// <summary>
  /// A page of the settings window. The window validates the page it leaves; the settings manager
  /// saves or undoes every page together.
  /// </summary>
  public interface ISetting {
    string SettingName { get; }

    bool ValidateChanges(SettingsWindow window);

    bool SaveChanges();

    void UndoChanges();

    void PerformPostDisplayOperations();

    void EnableAdvancedSettings(bool advancedSettingsEnabled);
  }
}
