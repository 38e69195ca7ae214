/*
 * Exposes the user's own contact and builds or looks up IContact objects from an address, a Tel
 * number or a SIP URI.
 */
namespace Framework {
  public interface IContactManager : IManageable {
    IContact MyContact { get; }
    IContact GetContact(AddinURI uri);
    IContact BuildContactFromTel(Tel number);
    IContact BuildContactFromSip(SipURI uri);
    IContact TryGetContactFromMyContacts(AddinURI uri);
    bool InDuplicatePhoneNumbers(AddinURI uri);
    IContact TryGetContactFromDuplicatePhoneNumbers(AddinURI uri);
  }
}
