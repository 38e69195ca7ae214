/*
 * Wraps a Lync SDK contact as a framework AddinContact. The native-contact constructor copies the
 * display name, SIP URI and phone endpoints into the base fields, and keeps the native contact and
 * its manager for later self checks. The plain-value constructor stores a name, SIP URI and one
 * number and leaves both references null, so IsNativeContact and IsSelf are false.
 * ClearNativeContact drops the native reference, after which IsNativeContact reports false while
 * the copied fields remain.
 */
using System;
using System.Collections.Generic;

using Microsoft.Lync.Model;
using Framework;

namespace LyncAddin
{
    public class LyncAddinContact : AddinContact
    {
        /// <summary>
        /// Null for contacts built from plain values, or after ClearNativeContact.
        /// </summary>
        private Microsoft.Lync.Model.Contact contact;
        /// <summary>
        /// Used only by IsSelf; null for the plain-value constructor.
        /// </summary>
        private LyncAddinContactManager myLyncAddinContactManager;

        public LyncAddinContact(Microsoft.Lync.Model.Contact contact, LyncAddinContactManager contactManager) : base()
        {

            this.contact = contact;
            
            Name = contact.GetContactInformation(ContactInformationType.DisplayName).ToString();
            SipUri = AddinURI.Create(contact.Uri);
            myLyncAddinContactManager = contactManager;

            // The endpoint list is cast to List<Object>; any other runtime type would throw
            // InvalidCastException here.
            List<Object> list = (List<Object>)contact.GetContactInformation(ContactInformationType.ContactEndpoints);
            foreach (Object o in list)
            {
                // We have to test for the class name because the type in the API is a private class.
                if (o.GetType().Name == "ContactEndpoint")
                {
                    Microsoft.Lync.Model.ContactEndpoint endpoint = (Microsoft.Lync.Model.ContactEndpoint)o;
                    // Only the four phone kinds are copied; other endpoint types are skipped.
                    if (endpoint.Type == ContactEndpointType.WorkPhone)
                    {
                        // Only the first endpoint of each kind is kept: with two work phones, the
                        // one that comes first in list order wins and the other is ignored.
                        if (AddinURI.IsNullOrEmpty(WorkTelUri))
                        {
                            this.WorkTelUri = new TelURI(endpoint.Uri);
                        }
                    }
                    else if (endpoint.Type == ContactEndpointType.MobilePhone)
                    {
                        if (AddinURI.IsNullOrEmpty(MobileTelUri))
                        {
                            this.MobileTelUri = new TelURI(endpoint.Uri);
                        }
                    }
                    else if (endpoint.Type == ContactEndpointType.HomePhone)
                    {
                        if (AddinURI.IsNullOrEmpty(HomeTelUri))
                        {
                            this.HomeTelUri = new TelURI(endpoint.Uri);
                        }
                    }
                    else if (endpoint.Type == ContactEndpointType.OtherPhone)
                    {
                        if (AddinURI.IsNullOrEmpty(OtherTelUri))
                        {
                            this.OtherTelUri = new TelURI(endpoint.Uri);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No native contact or manager is set, so the given number goes to OtherTelUri and the
        /// other phone fields stay unset.
        /// </summary>
        public LyncAddinContact(String name, Tel tel, AddinURI sip)
        {
            Name = name;
            OtherTelUri = tel;
            SipUri = sip;
        }

        override public bool IsSelf
        {
            get
            {
                // Contacts without a manager, such as those from the plain-value constructor, are
                // never reported as self.
                if (myLyncAddinContactManager == null) return false;

                return myLyncAddinContactManager.IsSelf(contact);
            }
        }

        override public bool IsNativeContact
        {
            get
            {
                return (contact != null);
            }
        }

        public Microsoft.Lync.Model.Contact NativeContact
        {
            get
            {
                return contact;
            }
        }

        /// <summary>
        /// Only the native reference is cleared; name, SIP and phone values copied by the
        /// constructor are kept.
        /// </summary>
        public override void ClearNativeContact()
        {
            contact = null;
        }
    }
}
