/*
 * Tracks which contact owns each SIP URI and phone number. It keeps two dictionaries keyed by
 * AddinURI: myContacts maps SIP URIs and phone numbers to the contact that owns them, and
 * duplicatePhoneNumbers holds contacts for numbers that more than one contact claims.
 * AddContactToListAndDuplicateList adds a contact under its SipUri and then walks its work,
 * mobile, home and other numbers in that order. A number moves out of myContacts into the
 * duplicate list when a different contact already holds it. Each private helper takes a shouldLock
 * flag: public paths lock, while RebuildContacts already holds both locks and passes rebuild=true
 * so nested calls skip locking. MyBootstrapper must be set before Initialize runs, since
 * Initialize dereferences it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Framework
{
    /// <summary>
    /// Subclasses supply enabling, lookup, building contacts from a Tel or SipURI, fetching card
    /// info and per-contact change subscriptions; the base class keeps the dictionaries consistent.
    /// </summary>
    public abstract class AddinContactManager : IContactManager, IManageable
    {
        private const string LOGTAG = "AddinContactManager: ";

        /// <summary>
        /// One contact may appear here under several keys: its SipUri and each phone number form it
        /// holds alone. Its SyncRoot guards every access made with shouldLock true.
        /// </summary>
        private ContactDictionary myContacts = new ContactDictionary();
        /// <summary>
        /// Entries are keyed by the stored contact's SipUri. The stored contact is a native tel
        /// contact or one built from the number by BuildContactFromTel.
        /// </summary>
        private ContactDictionary duplicatePhoneNumbers = new ContactDictionary();
        private IUserOptionsPaneManager myUserOptionsPaneManager;
        /// <summary>
        /// Read in ShowContactCard to suppress the card when the listener is disabled or after a
        /// right click.
        /// </summary>
        private ClientEventListener mocListener;

        protected IBootstrapper MyBootstrapper { get; set; }

        protected IClientManager MyCommunicator { get; set; }

        protected ContactCard MyContactCard { get; set; }

        public IContact MyContact { get; protected set; }

        protected AddinContactManager()
        {
            return;
        }

        /// <summary>
        /// Also clears any held contact card, so ShowContactCard has nothing to close until a
        /// subclass sets one.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            MyCommunicator = MyBootstrapper.ClientManager;
            mocListener = MyBootstrapper.ClientEventListener;
            myUserOptionsPaneManager = MyBootstrapper.UserOptionsPaneManager;
            MyContactCard = null;
        }

        /// <summary>
        /// Native contacts are unsubscribed before being dropped. Because the loop runs per key, a
        /// contact stored under several keys is unsubscribed once per key.
        /// </summary>
        protected void InitializeMyContacts()
        {
            lock (((ICollection)myContacts).SyncRoot)
            {
                if (myContacts != null)
                {
                    foreach (KeyValuePair<AddinURI, IContact> contactPair in myContacts)
                    {
                        if (contactPair.Value.IsNativeContact)
                        {
                            UnSubscribeToContactChangeEvents(contactPair.Value);
                        }
                    }
                    myContacts.Clear();
                }
                myContacts = new ContactDictionary();
            }
        }

        public bool InMyContacts(AddinURI uri)
        {
            return InMyContacts(uri, true);
        }

        /// <summary>
        /// Passing shouldLock false is for callers that already hold myContacts' lock, such as the
        /// rebuild path. A null or empty URI returns false without locking.
        /// </summary>
        private bool InMyContacts(AddinURI uri, bool shouldLock)
        {
            bool rtnValue = false;
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                if (shouldLock)
                {
                    lock (((ICollection)myContacts).SyncRoot)
                    {
                        rtnValue = myContacts.ContainsKey(uri);
                    }
                }
                else
                {
                    rtnValue = myContacts.ContainsKey(uri);
                }
            }
            return rtnValue;
        }

        public IContact TryGetContactFromMyContacts(AddinURI uri)
        {
            return TryGetContactFromMyContacts(uri, true);
        }

        /// <summary>
        /// Returns null when the URI is null, empty or not a key.
        /// </summary>
        private IContact TryGetContactFromMyContacts(AddinURI uri, bool shouldLock)
        {
            IContact rtnValue = null;
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                if (shouldLock)
                {
                    lock (((ICollection)myContacts).SyncRoot)
                    {
                        myContacts.TryGetValue(uri, out rtnValue);
                    }
                }
                else
                {
                    myContacts.TryGetValue(uri, out rtnValue);
                }
            }
            return rtnValue;
        }

        /// <summary>
        /// Keyed by the contact's SipUri, and an existing key is left untouched. Only the locking
        /// path subscribes to change events, so the rebuild path, which passes false, adds without
        /// subscribing.
        /// </summary>
        private void AddContactToMyContacts(IContact contact, bool shouldLock)
        {
            if (contact != null)
            {
                if (shouldLock)
                {
                    lock (((ICollection)myContacts).SyncRoot)
                    {
                        if (!myContacts.ContainsKey(contact.SipUri))
                        {
                            myContacts.Add(contact.SipUri, contact);
                            SubscribeToContactChangeEvents(contact);
                        }
                    }
                }
                else if (!myContacts.ContainsKey(contact.SipUri))
                {
                    myContacts.Add(contact.SipUri, contact);
                }
                // Logged even when the key already existed and nothing was added.
                Logger.Debug(LOGTAG + "Added " + contact.Name + " contact to myContacts");
            }
            return;
        }

        /// <summary>
        /// The first contact to claim a number keeps the key. No change subscription is made for
        /// number keys.
        /// </summary>
        private void AddNumberToMyContacts(Tel number, IContact contact, bool shouldLock)
        {
            if (!AddinURI.IsNullOrEmpty(number) && contact != null)
            {
                if (shouldLock)
                {
                    lock (((ICollection)myContacts).SyncRoot)
                    {
                        if (!myContacts.ContainsKey(number))
                        {
                            myContacts.Add(number, contact);
                        }
                    }
                }
                else if (!myContacts.ContainsKey(number))
                {
                    myContacts.Add(number, contact);
                }
                Logger.Debug(LOGTAG + "Added " + number.Debug + " -> " + contact.Name + " to myContacts");
            }
            return;
        }

        /// <summary>
        /// Removes just this key; other keys pointing at the same contact stay.
        /// </summary>
        private void RemoveURIFromMyContacts(AddinURI uri, bool shouldLock)
        {
            if (shouldLock)
            {
                lock (((ICollection)myContacts).SyncRoot)
                {
                    if (myContacts.ContainsKey(uri))
                    {
                        myContacts.Remove(uri);
                    }
                }
            }
            else if (myContacts.ContainsKey(uri))
            {
                myContacts.Remove(uri);
            }
            return;
        }

        public abstract bool Enable();

        public abstract bool Disable();

        public abstract IContact GetContact(AddinURI uri);

        public abstract void BeginGetContact(object searchValue, string searchField, AsyncCallback callBack, object state);

        public abstract IContact BuildContactFromTel(Tel number);

        public abstract IContact BuildContactFromSip(SipURI uri);

        /// <summary>
        /// Removes every key whose contact has the same SipUri, covering the SIP key and any number
        /// keys. Entries in duplicatePhoneNumbers are not touched.
        /// </summary>
        protected void RemoveContactFromMyContacts(IContact contact)
        {
            if (contact != null)
            {
                // Keys are gathered into a separate list first, since a dictionary can't be
                // changed while it is being enumerated.
                List<AddinURI> urisToRemove = new List<AddinURI>();
                lock (((ICollection)myContacts).SyncRoot)
                {
                    foreach (KeyValuePair<AddinURI, IContact> pair in myContacts)
                    {
                        if (pair.Value.SipUri.Equals(contact.SipUri))
                        {
                            urisToRemove.Add(pair.Key);
                        }
                    }
                    foreach (AddinURI uri in urisToRemove)
                    {
                        myContacts.Remove(uri);
                    }
                    // Unsubscribed once, under the lock, whether or not any key matched.
                    UnSubscribeToContactChangeEvents(contact);
                }
            }
        }

        /// <summary>
        /// Unlike InitializeMyContacts, no change events are unsubscribed here.
        /// </summary>
        protected void InitializeDuplicatePhoneNumbers()
        {
            lock (((ICollection)duplicatePhoneNumbers).SyncRoot)
            {
                if (duplicatePhoneNumbers != null)
                {
                    duplicatePhoneNumbers.Clear();
                }
                duplicatePhoneNumbers = new ContactDictionary();
            }
        }

        public bool InDuplicatePhoneNumbers(AddinURI uri)
        {
            return InDuplicatePhoneNumbers(uri, true);
        }

        private bool InDuplicatePhoneNumbers(AddinURI uri, bool shouldLock)
        {
            bool rtnValue = false;
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                if (shouldLock)
                {
                    lock (((ICollection)duplicatePhoneNumbers).SyncRoot)
                    {
                        rtnValue = duplicatePhoneNumbers.ContainsKey(uri);
                    }
                }
                else
                {
                    rtnValue = duplicatePhoneNumbers.ContainsKey(uri);
                }
            }
            return rtnValue;
        }

        /// <summary>
        /// Always locks; unlike the other lookups, there is no unlocked variant.
        /// </summary>
        public IContact TryGetContactFromDuplicatePhoneNumbers(AddinURI uri)
        {
            IContact rtnValue = null;
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                lock (((ICollection)duplicatePhoneNumbers).SyncRoot)
                {
                    duplicatePhoneNumbers.TryGetValue(uri, out rtnValue);
                }
            }
            return rtnValue;
        }

        /// <summary>
        /// Because the key is the stored contact's SipUri, a later InDuplicatePhoneNumbers check on
        /// a number matches only when that SipUri equals the number.
        /// </summary>
        private void AddContactToDuplicatePhoneNumbers(IContact contact, bool shouldLock)
        {
            if (contact != null)
            {
                if (shouldLock)
                {
                    lock (((ICollection)duplicatePhoneNumbers).SyncRoot)
                    {
                        if (!duplicatePhoneNumbers.ContainsKey(contact.SipUri))
                        {
                            duplicatePhoneNumbers.Add(contact.SipUri, contact);
                        }
                    }
                }
                else if (!duplicatePhoneNumbers.ContainsKey(contact.SipUri))
                {
                    duplicatePhoneNumbers.Add(contact.SipUri, contact);
                }
                Logger.Debug(LOGTAG + "Added " + contact.SipUri.Debug + " contact to duplicatePhoneNumbers");
            }
            return;
        }

        /// <summary>
        /// A null or empty URI is ignored, and removing a key that is absent does nothing.
        /// </summary>
        private void RemoveURIFromDuplicatePhoneNumbers(AddinURI uri, bool shouldLock)
        {
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                if (shouldLock)
                {
                    lock (((ICollection)duplicatePhoneNumbers).SyncRoot)
                    {
                        duplicatePhoneNumbers.Remove(uri);
                    }
                }
                else
                {
                    duplicatePhoneNumbers.Remove(uri);
                }
            }
            return;
        }

        /// <summary>
        /// rebuild true means the caller already holds both locks, so every helper is called with
        /// shouldLock false.
        /// </summary>
        protected void AddContactToListAndDuplicateList(IContact contact, bool rebuild = false)
        {
            if (contact != null)
            {
                // A contact is processed when its SipUri is not yet a key. A native contact whose
                // SipUri is a phone number is processed even if that number is already a key.
                if ((!InMyContacts(contact.SipUri, !rebuild)) || (contact.SipUri.IsTel && contact.IsNativeContact))
                {
                    AddContactToMyContacts(contact, !rebuild);
                    // For the user's own contact, mobile, home and other numbers are sent straight
                    // to the duplicate list instead of being mapped to the user.
                    bool myOtherNumbers = contact.IsSelf;
                    // add in order for priority
                    AddNumberToDuplicateListByType(contact, PhoneNumberType.GetType("work"), rebuild, (contact.IsNativeContact && contact.SipUri.IsSip), false);
                    AddNumberToDuplicateListByType(contact, PhoneNumberType.GetType("mobile"), rebuild, false, myOtherNumbers);
                    AddNumberToDuplicateListByType(contact, PhoneNumberType.GetType("home"), rebuild, false, myOtherNumbers);
                    AddNumberToDuplicateListByType(contact, PhoneNumberType.GetType("other"), rebuild, false, myOtherNumbers);
                }
            }
            return;
        }

        /// <summary>
        /// Each number expands to its ComparisonTelList, and every comparison form is handled
        /// separately, so one number can be mapped or marked duplicate under several keys. Example:
        /// contact A, with a SIP URI, holds a number as its mobile; non-native contact B, also SIP,
        /// lists it as home. The number is not yet a duplicate, A is found and its SipUri differs,
        /// so a contact built from the number goes to duplicatePhoneNumbers and the key leaves
        /// myContacts. Neither A nor B keeps it.
        /// </summary>
        private void AddNumberToDuplicateListByType(IContact contact, PhoneNumberType type, bool rebuild, bool forceInsert, bool myOtherNumbers)
        {
            Tel number = contact.GetPhoneNumberByType(type);
            if(!AddinURI.IsNullOrEmpty(number))
            {
                List<Tel> comparisonNumberList = number.ComparisonTelList;
                foreach (Tel comparisonNumber in comparisonNumberList)
                {
                    IContact contactInMyContacts;
                    if (!AddinURI.IsNullOrEmpty(comparisonNumber))
                    {
                        // Once a number is in the duplicate list, later claims without forceInsert
                        // leave it there.
                        if (!InDuplicatePhoneNumbers(comparisonNumber, !rebuild))
                        {
                            // addin contact has not yet been inserted
                            // get contact in myContacts
                            contactInMyContacts = TryGetContactFromMyContacts(comparisonNumber, !rebuild);
                            // The user's own numbers skip this branch even when unclaimed, falling
                            // into the next one because contactInMyContacts is null.
                            if ((contactInMyContacts == null) && !myOtherNumbers)
                            {
                                // nothing currently in MyContacts here, add it in
                                AddNumberToMyContacts(comparisonNumber, contact, !rebuild);
                            }
                            else if (contactInMyContacts == null ||
                                (!contactInMyContacts.SipUri.Equals(contact.SipUri) &&
                                    !(contactInMyContacts.SipUri.IsSip && !AddinURI.IsNullOrEmpty(contactInMyContacts.WorkTelUri) && contactInMyContacts.WorkTelUri.Equals(comparisonNumber))))
                            {
                                // Reached when the number is unclaimed or held by another contact.
                                // A SIP contact holding the number as its own work number is
                                // exempt, so its claim survives. A forcing claim skips the
                                // duplicate list unless it is the user's own number.
                                if (!forceInsert || myOtherNumbers)
                                {
                                    // add to duplicate phone number list
                                    if ((contactInMyContacts != null) &&
                                            contactInMyContacts.SipUri.IsTel && contactInMyContacts.SipUri.Equals(comparisonNumber) && contactInMyContacts.IsNativeContact)
                                    {
                                        // Prefers an existing native contact whose SipUri is this
                                        // number, then the incoming contact if it is such.
                                        // Otherwise a contact is built from the number by the
                                        // subclass.
                                        AddContactToDuplicatePhoneNumbers(contactInMyContacts, !rebuild);
                                    }
                                    else if (contact.SipUri.IsTel && contact.SipUri.Equals(comparisonNumber) && contact.IsNativeContact)
                                    {
                                        AddContactToDuplicatePhoneNumbers(contact, !rebuild);
                                    }
                                    else
                                    {
                                        AddContactToDuplicatePhoneNumbers(BuildContactFromTel(comparisonNumber), !rebuild);
                                    }
                                }
                                // remove from MyContacts
                                RemoveURIFromMyContacts(comparisonNumber, !rebuild);
                                // now insert this number
                                if (forceInsert)
                                {
                                    AddNumberToMyContacts(comparisonNumber, contact, !rebuild);
                                }
                            }
                        }
                        else if (forceInsert)
                        {
                            // A forcing claim also takes a number back out of the duplicate list
                            // and maps it to this contact.
                            AddNumberToMyContacts(comparisonNumber, contact, !rebuild);
                            RemoveURIFromDuplicatePhoneNumbers(comparisonNumber, !rebuild);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replays every contact into the emptied dictionaries. Locks are taken myContacts first, then
        /// duplicatePhoneNumbers; any other code nesting both must use the same order or risk
        /// deadlock.
        /// </summary>
        protected void RebuildContacts()
        {
            ContactDictionary previousMyContacts;
            ContactDictionary previousDuplicatePhoneNumbers;
            lock (((ICollection)myContacts).SyncRoot)
            {
                lock (((ICollection)duplicatePhoneNumbers).SyncRoot)
                {
                    // Both dictionaries are copied before clearing because the live ones are
                    // refilled while the old entries are replayed.
                    previousMyContacts = new ContactDictionary();
                    previousDuplicatePhoneNumbers = new ContactDictionary();
                    foreach (KeyValuePair<AddinURI, IContact> pair in myContacts)
                    {
                        previousMyContacts.Add(pair.Key, pair.Value);
                    }
                    foreach (KeyValuePair<AddinURI, IContact> pair in duplicatePhoneNumbers)
                    {
                        previousDuplicatePhoneNumbers.Add(pair.Key, pair.Value);
                    }
                    myContacts.Clear();
                    duplicatePhoneNumbers.Clear();
                    // set flags
                    foreach (IContact contact in previousMyContacts.Values)
                    {
                        // HasBeenHandled stops a contact stored under several keys from being
                        // replayed more than once. A contact in both snapshots is replayed only in
                        // the first pass.
                        contact.HasBeenHandled = false;
                    }
                    foreach (IContact duplicateContact in previousDuplicatePhoneNumbers.Values)
                    {
                        duplicateContact.HasBeenHandled = false;
                    }
                    // handle MyContacts
                    foreach (IContact contact in previousMyContacts.Values)
                    {
                        if (!contact.HasBeenHandled)
                        {
                            // Each tel URI on the contact is replaced by a clone from
                            // AddinURI.Clone or Tel.Clone before replay; a SIP SipUri is kept as
                            // is.
                            if (contact.SipUri.IsTel)
                            {
                                contact.SipUri = AddinURI.Clone(contact.SipUri);
                            }
                            if (!AddinURI.IsNullOrEmpty(contact.WorkTelUri))
                            {
                                contact.WorkTelUri = Tel.Clone(contact.WorkTelUri);
                            }
                            if (!AddinURI.IsNullOrEmpty(contact.HomeTelUri))
                            {
                                contact.HomeTelUri = Tel.Clone(contact.HomeTelUri);
                            }
                            if (!AddinURI.IsNullOrEmpty(contact.MobileTelUri))
                            {
                                contact.MobileTelUri = Tel.Clone(contact.MobileTelUri);
                            }
                            if (!AddinURI.IsNullOrEmpty(contact.OtherTelUri))
                            {
                                contact.OtherTelUri = Tel.Clone(contact.OtherTelUri);
                            }
                            // Passing true makes every nested helper skip its own lock, relying on
                            // the two held here, and also skips change-event subscription.
                            AddContactToListAndDuplicateList(contact, true);
                            contact.HasBeenHandled = true;
                        }
                    }
                    // handle duplicates
                    foreach (IContact duplicateContact in previousDuplicatePhoneNumbers.Values)
                    {
                        if (!duplicateContact.HasBeenHandled)
                        {
                            // want to make sure the duplicate contact is native to the addin
                            // it could have been inserted into duplicateList as the result of the above 'if' loop
                            if (duplicateContact.IsNativeContact)
                            {
                                if (duplicateContact.SipUri.IsTel)
                                {
                                    duplicateContact.SipUri = AddinURI.Clone(duplicateContact.SipUri);
                                }
                                if (!AddinURI.IsNullOrEmpty(duplicateContact.WorkTelUri))
                                {
                                    duplicateContact.WorkTelUri = Tel.Clone(duplicateContact.WorkTelUri);
                                }
                                if (!AddinURI.IsNullOrEmpty(duplicateContact.HomeTelUri))
                                {
                                    duplicateContact.HomeTelUri = Tel.Clone(duplicateContact.HomeTelUri);
                                }
                                if (!AddinURI.IsNullOrEmpty(duplicateContact.MobileTelUri))
                                {
                                    duplicateContact.MobileTelUri = Tel.Clone(duplicateContact.MobileTelUri);
                                }
                                if (!AddinURI.IsNullOrEmpty(duplicateContact.OtherTelUri))
                                {
                                    duplicateContact.OtherTelUri = Tel.Clone(duplicateContact.OtherTelUri);
                                }
                                AddContactToListAndDuplicateList(duplicateContact, true);
                            }
                            // Non-native duplicates are only flagged, not replayed; the first pass
                            // recreates any that still clash through BuildContactFromTel.
                            duplicateContact.HasBeenHandled = true;
                        }
                    }
                    previousMyContacts.Clear();
                    previousDuplicatePhoneNumbers.Clear();
                }
            }
        }

        /// <summary>
        /// Called by ShowContactCard with a non-empty URI list after any loaded card has been
        /// closed.
        /// </summary>
        protected abstract void getContactInfo(List<AddinURI> uris);

        /// <summary>
        /// Called only when a contact is added on the locking path; rebuild does not resubscribe.
        /// </summary>
        protected abstract void SubscribeToContactChangeEvents(IContact contact);

        protected abstract void UnSubscribeToContactChangeEvents(IContact contact);

        /// <summary>
        /// Opens a card only when the listener is enabled or absent, the click was not a right
        /// click, and the options pane exists and is on top.
        /// </summary>
        public void ShowContactCard(List<AddinURI> uris)
        {
            // uris must not be null, since Count is read outside the try; an empty list is logged
            // and ignored.
            if (uris.Count < 1)
            {
                Logger.UpdateLogFile("DataManager.showContactCard: uris empty");
                return;
            }

            try
            {
                if (mocListener != null && !mocListener.Enabled)
                {
                    Logger.UpdateLogFile("AddinContactManager: .showContactCard prior to being enabled");
                    return;
                }
                if (mocListener != null && mocListener.rightClicked)
                {
                    Logger.Debug("AddinContactManager: .showContactCard: right click. Don't present contactcard.");
                    // The right-click flag is consumed here, so only the next card request after a
                    // right click is suppressed.
                    mocListener.rightClicked = false;
                    return;
                }
                // only open contactCard if outlook userOptions panel is open and at the top
                if (myUserOptionsPaneManager.GetUserOptionsPane() != null && myUserOptionsPaneManager.IsMocOrAddinAtTop())
                {
                    // close existing contactcard if open
                    if (MyContactCard != null && MyContactCard.IsLoaded)
                    {
                        Logger.Debug("AddinContactManager: .showContactCard: close the old contact card.");
                        // Any loaded card is closed before new info is requested.
                        MyContactCard.stopStayOpenTimerAndClose();
                    }
                    getContactInfo(uris);
                }
            }
            catch (OutOfMemoryException)
            {
                // OutOfMemoryException is rethrown; every other exception is logged and swallowed,
                // so a failed card never reaches the caller.
                throw;
            }
            catch (Exception exc)
            {
                Logger.Debug(LOGTAG + ".showContactCard exception caught as " + exc.Message, exc);
            }
            return;
        }
    }
}
