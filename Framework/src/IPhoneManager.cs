/*
 * Adds enable, disable and update of phone settings to IManageable.
 */
namespace Framework {
  public interface IPhoneManager : IManageable {
    void EnablePhoneSettings();
    void DisablePhoneSettings();
    void UpdatePhoneSettings();
  }
}
