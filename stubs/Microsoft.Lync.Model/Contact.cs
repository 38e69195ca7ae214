// Stand-in for the Lync client SDK (Microsoft.Lync.Model): a contact of the client. Its information
// is kept per type; a contact made from a URI knows its URI, a display name taken from that URI,
// a phone endpoint when the URI is a tel: URI, and the presence published for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Lync.Model
{
    public class ContactInformationChangedEventArgs : EventArgs
    {
        internal ContactInformationChangedEventArgs(IEnumerable<ContactInformationType> changed)
        {
            ChangedContactInformation = changed;
        }

        public IEnumerable<ContactInformationType> ChangedContactInformation { get; private set; }
    }

    public class ContactEndpoint
    {
        internal ContactEndpoint(ContactEndpointType type, string uri)
        {
            Type = type;
            Uri = uri;
        }

        public ContactEndpointType Type { get; private set; }
        public string Uri { get; private set; }
    }

    public class Contact
    {
        private readonly Dictionary<ContactInformationType, object> information = new Dictionary<ContactInformationType, object>();

        internal Contact(string uri)
        {
            Uri = uri;
            List<object> endpoints = new List<object>();
            if (uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                endpoints.Add(new ContactEndpoint(ContactEndpointType.OtherPhone, uri));
            }
            // In this stub the display name is only cut from the URI by DisplayNameFromUri (for
            // example "sip:ann.lee@host" gives "ann.lee"), whereas the Lync client takes a
            // contact's display name from the contact's published information.
            information[ContactInformationType.DisplayName] = DisplayNameFromUri(uri);
            information[ContactInformationType.ContactEndpoints] = endpoints;
            information[ContactInformationType.Availability] = ContactAvailability.None;
            information[ContactInformationType.ActivityId] = new List<object>();
        }

        public string Uri { get; private set; }

        public event EventHandler<ContactInformationChangedEventArgs> ContactInformationChanged;

        public object GetContactInformation(ContactInformationType type)
        {
            lock (information)
            {
                object value;
                information.TryGetValue(type, out value);
                return value;
            }
        }

        public IDictionary<ContactInformationType, object> GetContactInformation(IEnumerable<ContactInformationType> types)
        {
            Dictionary<ContactInformationType, object> values = new Dictionary<ContactInformationType, object>();
            foreach (ContactInformationType type in types)
            {
                values[type] = GetContactInformation(type);
            }
            return values;
        }

        /// <summary>Stores new values and tells the subscribers which types changed.</summary>
        internal void SetContactInformation(IDictionary<ContactInformationType, object> values)
        {
            lock (information)
            {
                foreach (KeyValuePair<ContactInformationType, object> pair in values)
                {
                    information[pair.Key] = pair.Value;
                }
            }
            EventHandler<ContactInformationChangedEventArgs> handler = ContactInformationChanged;
            if (handler != null && values.Count > 0)
            {
                handler(this, new ContactInformationChangedEventArgs(values.Keys.ToList()));
            }
        }

        /// <summary>"sip:ann.lee@host" gives "ann.lee", "tel:+123" gives "+123".</summary>
        private static string DisplayNameFromUri(string uri)
        {
            string name = uri;
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                name = name.Substring(colon + 1);
            }
            int at = name.IndexOf('@');
            if (at > 0)
            {
                name = name.Substring(0, at);
            }
            int semicolon = name.IndexOf(';');
            if (semicolon > 0)
            {
                name = name.Substring(0, semicolon);
            }
            return name;
        }
    }
}
