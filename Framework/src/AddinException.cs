/*
 * Defines the add-in's base exception with the four usual constructors, including the
 * serialization one. ServiceNotAvailableException derives from it and takes a message with an
 * optional inner exception. The assembly is also marked CLS-compliant here.
 */
using Framework;
using System;
[assembly: CLSCompliant(true)]

namespace Framework
{
    public class AddinException : Exception
    {
        public AddinException()
        {
        }

        public AddinException(string message)
            : base(message)
        {
        }

        public AddinException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected AddinException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class ServiceNotAvailableException : AddinException
    {
        public ServiceNotAvailableException(string message)
            : base(message)
        {
        }

        public ServiceNotAvailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
