/*
 * Builds a message object from its class name: CreateMessage looks the name up as a type in this
 * factory's own namespace, creates it with its parameterless constructor, and returns it only if
 * it is a BaseMessage; every other failure except running out of memory yields null.
 */
using System;

namespace OneXSparkXMLProvider
{
    public class XMLMessageFactory
    {
        public static void WriteLineTimeStamp(string format, params object[] values)
        {
        }

        public BaseMessage CreateMessage(string sMsgName)
        {
            try
            {
                // Passing true makes an unknown name throw, which the catch below turns into null;
                // "Foo" resolves as "OneXSparkXMLProvider.Foo".
                Type msgType = Type.GetType(this.GetType().Namespace + "." + sMsgName, true);
                object msgTypeObject = Activator.CreateInstance(msgType);

                if (null == msgTypeObject)
                    return null;

                BaseMessage tmpBaseMsg;
                // A type that exists but does not derive from BaseMessage gives null instead of an
                // exception.
                if (!(msgTypeObject is BaseMessage))
                {
                    return null;
                }
                else
                {
                    tmpBaseMsg = (BaseMessage)msgTypeObject;
                }

                return tmpBaseMsg;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                WriteLineTimeStamp("CreateMessage " + (String.IsNullOrEmpty(sMsgName) ? String.Empty : sMsgName) + " ERROR: ", ex.Message);

                return null;
            }
        }
    }
}
