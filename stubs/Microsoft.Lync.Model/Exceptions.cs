// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the exceptions the add-in catches.
using System;

namespace Microsoft.Lync.Model
{
    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message) { }
    }

    public class OperationException : LyncClientException
    {
        public OperationException(string message) : base(message) { }
    }

    public class NotSignedInException : LyncClientException
    {
        public NotSignedInException(string message) : base(message) { }
    }
}
