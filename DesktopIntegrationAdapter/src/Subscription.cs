namespace DesktopIntegration.Adapter
{
    using System.Xml;
    using System.Xml.Schema;
    using System.ServiceModel;
    using System;
    using Framework;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class Subscription {
        
        private EventType[] eventTypesField;
        
        private string callBackUrlField;
        
        private HttpMethod httpMethodField;
        
        private bool httpMethodFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("eventTypes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EventType[] eventTypes {
            get {
                return this.eventTypesField;
            }
            set {
                this.eventTypesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string callBackUrl {
            get {
                return this.callBackUrlField;
            }
            set {
                this.callBackUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public HttpMethod httpMethod {
            get {
                return this.httpMethodField;
            }
            set {
                this.httpMethodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool httpMethodSpecified {
            get {
                return this.httpMethodFieldSpecified;
            }
            set {
                this.httpMethodFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class SubscriptionResponse {
        
        private HttpMethod methodField;
        
        private bool methodFieldSpecified;
        
        private string subscriptionUrlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public HttpMethod method {
            get {
                return this.methodField;
            }
            set {
                this.methodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool methodSpecified {
            get {
                return this.methodFieldSpecified;
            }
            set {
                this.methodFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string subscriptionUrl {
            get {
                return this.subscriptionUrlField;
            }
            set {
                this.subscriptionUrlField = value;
            }
        }
    }
}
