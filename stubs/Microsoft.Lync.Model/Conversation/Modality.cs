// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Conversation): the modalities of a
// conversation and their properties.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    [Flags]
    public enum ModalityTypes
    {
        InstantMessage = 1
    }

    public enum ModalityProperty
    {
        IMSessionType
    }

    public class MessageSentEventArgs : EventArgs
    {
        internal MessageSentEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class Modality
    {
        internal Modality()
        {
            Properties = new Dictionary<ModalityProperty, object>();
        }

        public IDictionary<ModalityProperty, object> Properties { get; private set; }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality()
        {
        }

        /// <summary>
        /// Never raised in this stub; the Lync SDK raises it when an instant message arrives.
        /// </summary>
        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;
    }
}
