/*
 * Describes one contact: a name, a SIP address, work, mobile, home and other Tel numbers, and
 * lookups from a PhoneNumberType to a Tel and from an address to a device type.
 */
namespace Framework {
  public interface IContact {
    string Name { get; set; }
    AddinURI SipUri { get; set; }
    string DeviceName { get; set; }
    Tel WorkTelUri { get; set; }
    Tel MobileTelUri { get; set; }
    Tel HomeTelUri { get; set; }
    Tel OtherTelUri { get; set; }
    bool IsSelf { get; }
    bool IsNativeContact { get; }
    void ClearNativeContact();
    bool HasBeenHandled { get; set; }
    Tel GetPhoneNumberByType(PhoneNumberType type);
    string GetDeviceTypeByNumber(AddinURI uri);
    string GetDeviceTypeByHierarchy();
    string ToString();
  }
}
