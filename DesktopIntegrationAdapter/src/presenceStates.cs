namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.avaya.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.avaya.com/", IsNullable=false)]
    public partial class presenceStates {
        
        private PresenceState[] presenceStateField;
                
        [System.Xml.Serialization.XmlElementAttribute("presenceState", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PresenceState[] presenceState {
            get {
                return this.presenceStateField;
            }
            set {
                this.presenceStateField = value;
            }
        }
    }
}
