// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the client's contacts. It gives one
// contact per URI and searches the contacts it knows by display name or URI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Lync.Model
{
    public class SearchResults
    {
        internal SearchResults(IList<Contact> contacts)
        {
            Contacts = contacts;
        }

        public IList<Contact> Contacts { get; private set; }
    }

    public class ContactManager
    {
        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);

        internal ContactManager()
        {
        }

        /// <summary>The contact of this URI, made the first time it is asked for.</summary>
        public Contact GetContactByUri(string contactUri)
        {
            if (String.IsNullOrEmpty(contactUri) || contactUri.Trim().Length == 0)
            {
                throw new ArgumentException("Empty contact URI", "contactUri");
            }
            string uri = contactUri.Trim();
            lock (contacts)
            {
                Contact contact;
                if (!contacts.TryGetValue(uri, out contact))
                {
                    contact = new Contact(uri);
                    contacts.Add(uri, contact);
                }
                return contact;
            }
        }

        public IAsyncResult BeginSearch(string searchString, AsyncCallback contactsAndGroupsCallback, object state)
        {
            return StandInAsyncResult.Run(() => Search(searchString), contactsAndGroupsCallback, state);
        }

        public SearchResults EndSearch(IAsyncResult asyncResult)
        {
            return (SearchResults)StandInAsyncResult.End(asyncResult);
        }

        /// <summary>Known contacts whose display name or URI contains the text, case ignored.</summary>
        private SearchResults Search(string searchString)
        {
            string text = (searchString ?? String.Empty).Trim();
            lock (contacts)
            {
                List<Contact> found = contacts.Values.Where(c =>
                    text.Length > 0 &&
                    (c.Uri.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                     Convert.ToString(c.GetContactInformation(ContactInformationType.DisplayName)).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    .ToList();
                return new SearchResults(found);
            }
        }
    }
}
