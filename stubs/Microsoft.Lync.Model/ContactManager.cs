// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the client's contacts. It gives one
// contact per URI and searches the contacts it knows by display name or URI. The signed-in user
// and the contacts' names and numbers are read from lyncclient.contacts in the program's folder, one
// contact a line: "URI|display name|work|mobile|home|other" (numbers as tel: URIs, empty where
// there is none); the line that begins with "self " is the signed-in user. A contact the file
// doesn't list has only what its URI tells.
using System;
using System.Collections.Generic;
using System.IO;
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
        private const string ContactsFile = "lyncclient.contacts";
        private static readonly ContactEndpointType[] NumberTypes =
            { ContactEndpointType.WorkPhone, ContactEndpointType.MobilePhone, ContactEndpointType.HomePhone, ContactEndpointType.OtherPhone };

        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string[]> listed = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        internal ContactManager()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ContactsFile);
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                bool self = line.StartsWith("self ");
                string[] fields = (self ? line.Substring(5) : line).Split('|').Select(f => f.Trim()).ToArray();
                listed[fields[0]] = fields;
                if (self)
                {
                    SelfUri = fields[0];
                }
            }
        }

        /// <summary>The signed-in user's URI named by the contacts file, or null.</summary>
        internal string SelfUri { get; private set; }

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
                    string[] fields;
                    if (listed.TryGetValue(uri, out fields))
                    {
                        contact.SetContactInformation(ListedInformation(fields));
                    }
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

        /// <summary>The display name and numbers of a line of the contacts file.</summary>
        private static Dictionary<ContactInformationType, object> ListedInformation(string[] fields)
        {
            Dictionary<ContactInformationType, object> values = new Dictionary<ContactInformationType, object>();
            if (fields.Length > 1 && fields[1].Length > 0)
            {
                values[ContactInformationType.DisplayName] = fields[1];
            }
            List<object> endpoints = new List<object>();
            for (int i = 0; i < NumberTypes.Length && i + 2 < fields.Length; i++)
            {
                if (fields[i + 2].Length > 0)
                {
                    endpoints.Add(new ContactEndpoint(NumberTypes[i], fields[i + 2]));
                }
            }
            values[ContactInformationType.ContactEndpoints] = endpoints;
            return values;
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
