/*
 * Keeps the Lync client's contacts in the lists inherited from AddinContactManager, wrapping each
 * client contact as a LyncAddinContact. Enable resets the lists through InitializeMyContacts and
 * InitializeDuplicatePhoneNumbers, then adds the signed-in user as MyContact and publishes that
 * user's work number and name. GetContact checks the cached list first, then the duplicate-number
 * list for tel addresses, then asks the client. If the client throws, it falls back to a contact
 * built from the address alone. Change events from the client replace a cached contact with one
 * read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Lync.Model;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The contacts of the Lync client. A contact is fetched from the client the first time it is
    /// asked for and kept, with its numbers, in the lists of AddinContactManager; the signed-in
    /// user is MyContact.
    /// </summary>
    public class LyncAddinContactManager : AddinContactManager
    {
        private const string LOGTAG = "LyncAddinContactManager: ";

        public LyncAddinContactManager(IBootstrapper bootstrapper)
        {
            MyBootstrapper = bootstrapper;
        }

        /// <summary>
        /// The signed-in user of the Lync client.
        /// </summary>
        public Self Myself
        {
            // Calls LyncClient.GetClient() on every read rather than keeping a reference, so a
            // client that is not running or not signed in throws at the point of use.
            get { return LyncClient.GetClient().Self; }
        }

        public bool IsSelf(Contact contact)
        {
            try
            {
                // A null contact gives false without touching the client. URIs are compared
                // ordinally and ignoring case, so "sip:A@x" matches "sip:a@x".
                return contact != null && String.Equals(contact.Uri, Myself.Contact.Uri, StringComparison.OrdinalIgnoreCase);
            }
            catch (OutOfMemoryException)
            {
                // OutOfMemoryException is rethrown so it is never mistaken for an unavailable
                // client; the other catch blocks in this class follow the same rule.
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "IsSelf: the client is not available. " + e.Message);
                return false;
            }
        }

        public override bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");
            try
            {
                // The lists are reset before MyContact is created. If wrapping Myself throws,
                // Enable returns false with the lists already reset.
                InitializeMyContacts();
                InitializeDuplicatePhoneNumbers();
                MyContact = new LyncAddinContact(Myself.Contact, this);
                // Putting the user in the duplicate list as well lets the user's own numbers count
                // when deciding whether a number is shared.
                AddContactToListAndDuplicateList(MyContact);
                // The providers call from the user's work number and under the user's name.
                Tel.MyNumber = AddinURI.IsNullOrEmpty(MyContact.WorkTelUri) ? Tel.EMPTY : MyContact.WorkTelUri;
                MyBootstrapper.ConfigurationDataManager.MyClientName = MyContact.Name;
                return true;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Enable failed.", e);
                return false;
            }
        }

        public override bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");
            InitializeMyContacts();
            InitializeDuplicatePhoneNumbers();
            return true;
        }

        /// <summary>
        /// A known contact, else the Lync client's contact of this address; a number that belongs
        /// to more than one contact gives its entry of the duplicate list. Null for an empty address.
        /// </summary>
        public override IContact GetContact(AddinURI uri)
        {
            if (AddinURI.IsNullOrEmpty(uri))
            {
                return null;
            }

            // The cached list wins, so the duplicate list is consulted only when the cache misses.
            IContact contact = TryGetContactFromMyContacts(uri);
            if (contact != null)
            {
                return contact;
            }
            // Only tel addresses are checked against the duplicate list; a SIP address goes
            // straight to the client.
            if (uri.IsTel && InDuplicatePhoneNumbers(uri))
            {
                return TryGetContactFromDuplicatePhoneNumbers(uri);
            }

            try
            {
                // GetContactByUri failing, for example with no such contact or no client, lands in
                // the catch below.
                contact = new LyncAddinContact(LyncClient.GetClient().ContactManager.GetContactByUri(uri.Uri), this);
                AddContactToListAndDuplicateList(contact);
                // A contact already listed under the same address is the one handed out.
                return TryGetContactFromMyContacts(uri) ?? contact;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "GetContact: no Lync contact for " + uri.Debug + ". " + e.Message);
                // The fallback contact is not added to the lists, so the next GetContact for that
                // address asks the client again.
                return uri.IsTel ? BuildContactFromTel((Tel)uri) : BuildContactFromSip(uri as SipURI);
            }
        }

        /// <summary>
        /// Looks the contact up on a worker thread; the callback ends the lookup through the
        /// AsyncGetContact delegate.
        /// </summary>
        public override void BeginGetContact(object searchValue, string searchField, AsyncCallback callBack, object state)
        {
            AsyncGetContact getContact = new AsyncGetContact(GetContactBy);
            getContact.BeginInvoke(searchValue, searchField, callBack, state);
        }

        private IContact GetContactBy(object searchValue, string searchField)
        {
            // Field names are compared case-sensitively, so "uri" falls through to the log line
            // and returns null.
            if ("Uri".Equals(searchField))
            {
                return GetContact(searchValue as AddinURI);
            }
            if ("DisplayName".Equals(searchField))
            {
                string name = searchValue as string;
                if (String.IsNullOrEmpty(name))
                {
                    return null;
                }
                ContactManager nativeContactManager = LyncClient.GetClient().ContactManager;
                // EndSearch is called right after BeginSearch, so this worker thread blocks until
                // the client's search completes.
                SearchResults results = nativeContactManager.EndSearch(nativeContactManager.BeginSearch(name, null, null));
                // The search can return partial matches; only the first contact whose display name
                // equals the text, ignoring case, is taken. Convert.ToString turns a missing name
                // into an empty string, which never equals the non-empty search text.
                Contact found = results.Contacts.FirstOrDefault(c =>
                    name.Equals(Convert.ToString(c.GetContactInformation(ContactInformationType.DisplayName)), StringComparison.OrdinalIgnoreCase));
                // The match is resolved again by URI through GetContact, so it is cached and
                // shared like any other contact.
                return (found == null) ? null : GetContact(AddinURI.Create(found.Uri));
            }
            Logger.Debug(LOGTAG + "BeginGetContact: unknown search field " + searchField);
            return null;
        }

        public override IContact BuildContactFromTel(Tel number)
        {
            if (AddinURI.IsNullOrEmpty(number))
            {
                return null;
            }
            // The number is passed for both address arguments, whereas BuildContactFromSip passes
            // null for the first one.
            return new LyncAddinContact(number.FriendlyName, number, number);
        }

        public override IContact BuildContactFromSip(SipURI uri)
        {
            if (AddinURI.IsNullOrEmpty(uri))
            {
                return null;
            }
            return new LyncAddinContact(uri.FriendlyName, null, uri);
        }

        /// <summary>
        /// Shows the contact card of these contacts, as ShowContactCard asks.
        /// </summary>
        protected override void getContactInfo(List<AddinURI> uris)
        {
            ContactDictionary contacts = new ContactDictionary();
            foreach (AddinURI uri in uris)
            {
                IContact contact = GetContact(uri);
                // Entries are keyed by SipUri, so several addresses that resolve to one contact
                // give a single card entry; addresses that resolve to null are skipped.
                if (contact != null && !contacts.ContainsKey(contact.SipUri))
                {
                    contacts.Add(contact.SipUri, contact);
                }
            }
            // Each call replaces MyContactCard with a card for this set of contacts.
            MyContactCard = new ContactCard(contacts, MyCommunicator, MyBootstrapper);
        }

        protected override void SubscribeToContactChangeEvents(IContact contact)
        {
            LyncAddinContact lyncContact = contact as LyncAddinContact;
            // Only wrappers that hold a native client contact can raise change events; any other
            // contact is ignored.
            if (lyncContact != null && lyncContact.NativeContact != null)
            {
                lyncContact.NativeContact.ContactInformationChanged += NativeContact_ContactInformationChanged;
            }
        }

        protected override void UnSubscribeToContactChangeEvents(IContact contact)
        {
            LyncAddinContact lyncContact = contact as LyncAddinContact;
            if (lyncContact != null && lyncContact.NativeContact != null)
            {
                // Removal uses the same method group as the subscription, so exactly that handler
                // is detached.
                lyncContact.NativeContact.ContactInformationChanged -= NativeContact_ContactInformationChanged;
            }
        }

        /// <summary>
        /// A new name or new numbers replace the contact in the lists by one read afresh from the
        /// client.
        /// </summary>
        private void NativeContact_ContactInformationChanged(object sender, ContactInformationChangedEventArgs e)
        {
            // Changes to anything other than endpoints (the numbers) or the display name leave the
            // cached contact as it is.
            if (!e.ChangedContactInformation.Contains(ContactInformationType.ContactEndpoints)
                && !e.ChangedContactInformation.Contains(ContactInformationType.DisplayName))
            {
                return;
            }
            try
            {
                Contact nativeContact = (Contact)sender;
                // The cached entry is found by the native contact's URI; a contact that is not in
                // the list is left untouched.
                IContact oldContact = TryGetContactFromMyContacts(AddinURI.Create(nativeContact.Uri));
                if (oldContact != null)
                {
                    Logger.Debug(LOGTAG + "Contact information changed for " + oldContact.Name);
                    // The old entry is removed before the new one is added, so the lists never
                    // hold both versions.
                    RemoveContactFromMyContacts(oldContact);
                    LyncAddinContact newContact = new LyncAddinContact(nativeContact, this);
                    AddContactToListAndDuplicateList(newContact);
                    if (newContact.IsSelf)
                    {
                        // When the changed contact is the user, MyContact is pointed at the new
                        // wrapper.
                        MyContact = newContact;
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown into the client's event raiser.
                Logger.Debug(LOGTAG + "ContactInformationChanged: ", ex);
            }
        }
    }
}
