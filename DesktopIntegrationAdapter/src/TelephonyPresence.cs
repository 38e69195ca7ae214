namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.avaya.com/")]
    public partial class TelephonyPresence {
        
        private string forDeviceField;
        
        private bool stateUnknownField;
        
        private bool canPickupField;
        
        private bool ringingField;
        
        private bool onhookField;
        
        private bool onlineField;
        
        private bool dndonField;
        
        private bool inserviceField;
        
        private bool fwdonField;
        
        private string fwdToField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string forDevice {
            get {
                return this.forDeviceField;
            }
            set {
                this.forDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool stateUnknown {
            get {
                return this.stateUnknownField;
            }
            set {
                this.stateUnknownField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool canPickup {
            get {
                return this.canPickupField;
            }
            set {
                this.canPickupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool ringing {
            get {
                return this.ringingField;
            }
            set {
                this.ringingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool onhook {
            get {
                return this.onhookField;
            }
            set {
                this.onhookField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool online {
            get {
                return this.onlineField;
            }
            set {
                this.onlineField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool dndon {
            get {
                return this.dndonField;
            }
            set {
                this.dndonField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool inservice {
            get {
                return this.inserviceField;
            }
            set {
                this.inserviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool fwdon {
            get {
                return this.fwdonField;
            }
            set {
                this.fwdonField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fwdTo {
            get {
                return this.fwdToField;
            }
            set {
                this.fwdToField = value;
            }
        }
    }
}
