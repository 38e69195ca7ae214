namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.avaya.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.avaya.com/", IsNullable=false)]
    public partial class telephonyPresenceEvent {
        
        private TelephonyPresence telephonyPresenceField;
                
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TelephonyPresence telephonyPresence {
            get {
                return this.telephonyPresenceField;
            }
            set {
                this.telephonyPresenceField = value;
            }
        }
    }
}
