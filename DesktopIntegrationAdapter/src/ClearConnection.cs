/*
 * Request to clear one connection, optionally with correlator data and a reason cause. The reason
 * is sent only when reasonSpecified is set.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ClearConnection {

        private ConnectionID connectionToBeClearedField;

        private CorrelatorData correlatorDataField;

        /// <summary>
        /// EventCause is an enum and cannot be null, so the flag below makes it optional.
        /// </summary>
        private EventCause reasonField;

        private bool reasonFieldSpecified;

        public ConnectionID connectionToBeCleared {
            get {
                return this.connectionToBeClearedField;
            }
            set {
                this.connectionToBeClearedField = value;
            }
        }

        public CorrelatorData correlatorData {
            get {
                return this.correlatorDataField;
            }
            set {
                this.correlatorDataField = value;
            }
        }

        public EventCause reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }

        /// <summary>
        /// Follows XmlSerializer's Specified convention: while false, the reason element is kept
        /// out of the output whatever reason holds, and after reading it is true only if a reason
        /// element arrived. It defaults to false, so setting reason alone sends nothing.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
            }
        }
    }
}
