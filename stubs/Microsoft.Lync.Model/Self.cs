// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the signed-in user. Publishing stores
// the availability and activity on the user's own contact, which then raises ContactInformationChanged.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model
{
    public class Self
    {
        internal Self(Contact contact)
        {
            Contact = contact;
            Contact.SetContactInformation(new Dictionary<ContactInformationType, object>
            {
                { ContactInformationType.Availability, ContactAvailability.Free }
            });
        }

        public Contact Contact { get; private set; }

        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> contactInformation, AsyncCallback callback, object state)
        {
            return StandInAsyncResult.Run(() => { Publish(contactInformation); return null; }, callback, state);
        }

        public void EndPublishContactInformation(IAsyncResult asyncResult)
        {
            StandInAsyncResult.End(asyncResult);
        }

        /// <summary>
        /// Availability is taken as a ContactAvailability or its int value; the activity is kept
        /// as the list of activities the contact reports.
        /// </summary>
        private void Publish(IDictionary<PublishableContactInformationType, object> contactInformation)
        {
            Dictionary<ContactInformationType, object> values = new Dictionary<ContactInformationType, object>();
            foreach (KeyValuePair<PublishableContactInformationType, object> pair in contactInformation)
            {
                if (pair.Key == PublishableContactInformationType.Availability)
                {
                    ContactAvailability availability = (ContactAvailability)Convert.ToInt32(pair.Value);
                    if (!Enum.IsDefined(typeof(ContactAvailability), availability) || availability == ContactAvailability.Invalid)
                    {
                        throw new ArgumentException("Not an availability: " + pair.Value);
                    }
                    values[ContactInformationType.Availability] = availability;
                    if (!contactInformation.ContainsKey(PublishableContactInformationType.ActivityId))
                    {
                        // A new availability without an activity ends the activity published before.
                        values[ContactInformationType.ActivityId] = new List<object>();
                    }
                }
                else if (pair.Key == PublishableContactInformationType.ActivityId)
                {
                    values[ContactInformationType.ActivityId] = new List<object> { pair.Value };
                }
            }
            Contact.SetContactInformation(values);
        }
    }
}
