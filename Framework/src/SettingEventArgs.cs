/*
 * Carries a settings event's type, status code and reason to its handlers, plus an EnableOneXDebug
 * flag that stays settable after construction. Only the type and reason are reference values; the
 * code and flag are plain values.
 */
using System.Text;

namespace Framework
{
    public class SettingEventArgs : AbstractEventArgs
    {
        private const string LOGTAG = "SettingEventArgs: ";

        private bool isOneXDebugEnabled;

        private int iStatusCode;

        private string sReason;

        private string sEventType;

        public SettingEventArgs(string eventType, int statusCode, string reason, bool isEnabled)
        {
            isOneXDebugEnabled = isEnabled;
            iStatusCode = statusCode;
            sReason = reason;
            sEventType = eventType;
        }

        /// <summary>
        /// With this constructor the debug flag keeps its default of false.
        /// </summary>
        public SettingEventArgs(string eventType, int statusCode, string reason)
        {
            iStatusCode = statusCode;
            sReason = reason;
            sEventType = eventType;
        }

        public bool EnableOneXDebug
        {
            get
            {
                return isOneXDebugEnabled;
            }
            set
            {
                isOneXDebugEnabled = value;
            }
        }

        public int StatusCode
        {
            get
            {
                return iStatusCode;
            }
        }

        public string EventType
        {
            get
            {
                return sEventType;
            }
        }

        public string Reason
        {
            get
            {
                return sReason;
            }
        }

        /// <summary>
        /// Prints only the event type and debug flag; status code and reason are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("SettingEventArgs: EventType=");
            stringBuilder.Append(EventType);
            stringBuilder.Append("; OneXDebugEnabled=");
            if (EnableOneXDebug)
            {
                stringBuilder.Append("true");
            }
            else
            {
                stringBuilder.Append("false");
            }
            stringBuilder.Append(";");
            return stringBuilder.ToString();
        }
    }
}
