namespace DesktopIntegration.Adapter
{
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class EnqueueResponse {
        
        private CSTACommonArguments extensionsField;
        
        public CSTACommonArguments extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ProxyMakeCall {
        
        private DeviceID targetDeviceField;
        
        private DeviceID callingDeviceField;
        
        private DeviceID calledDirectoryNumberField;
        
        private byte[] accountCodeField;
        
        private byte[] authCodeField;
        
        private AutoOriginate autoOriginateField;
        
        private CorrelatorData correlatorDataField;
        
        private UserData userDataField;
        
        private CallCharacteristics callCharacteristicsField;
        
        private MediaCallCharacteristics mediaCallCharacteristicsField;
        
        private ConnectionInformation callingConnectionInfoField;
        
        private string subjectOfCallField;
        
        private string languagePreferencesField;
        
        private EventCause reasonField;
        
        private bool reasonFieldSpecified;
        
        private bool requestForConferenceField;
        
        private bool conferenceRequestOwnerField;
        
        private CSTACommonArguments extensionsField;
        
        public ProxyMakeCall() {
            this.autoOriginateField = AutoOriginate.prompt;
        }

        public DeviceID targetDevice {
            get {
                return this.targetDeviceField;
            }
            set {
                this.targetDeviceField = value;
            }
        }

        public DeviceID callingDevice {
            get {
                return this.callingDeviceField;
            }
            set {
                this.callingDeviceField = value;
            }
        }

        public DeviceID calledDirectoryNumber {
            get {
                return this.calledDirectoryNumberField;
            }
            set {
                this.calledDirectoryNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] accountCode {
            get {
                return this.accountCodeField;
            }
            set {
                this.accountCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] authCode {
            get {
                return this.authCodeField;
            }
            set {
                this.authCodeField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(AutoOriginate.prompt)]
        public AutoOriginate autoOriginate {
            get {
                return this.autoOriginateField;
            }
            set {
                this.autoOriginateField = value;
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

        public UserData userData {
            get {
                return this.userDataField;
            }
            set {
                this.userDataField = value;
            }
        }

        public CallCharacteristics callCharacteristics {
            get {
                return this.callCharacteristicsField;
            }
            set {
                this.callCharacteristicsField = value;
            }
        }

        public MediaCallCharacteristics mediaCallCharacteristics {
            get {
                return this.mediaCallCharacteristicsField;
            }
            set {
                this.mediaCallCharacteristicsField = value;
            }
        }

        public ConnectionInformation callingConnectionInfo {
            get {
                return this.callingConnectionInfoField;
            }
            set {
                this.callingConnectionInfoField = value;
            }
        }

        public string subjectOfCall {
            get {
                return this.subjectOfCallField;
            }
            set {
                this.subjectOfCallField = value;
            }
        }

        public string languagePreferences {
            get {
                return this.languagePreferencesField;
            }
            set {
                this.languagePreferencesField = value;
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
            }
        }

        public bool requestForConference {
            get {
                return this.requestForConferenceField;
            }
            set {
                this.requestForConferenceField = value;
            }
        }

        public bool conferenceRequestOwner {
            get {
                return this.conferenceRequestOwnerField;
            }
            set {
                this.conferenceRequestOwnerField = value;
            }
        }

        public CSTACommonArguments extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ProxyMakeCallResponse {
        
        private ConnectionID callingDeviceField;
        
        private MediaCallCharacteristics mediaCallCharacteristicsField;
        
        private ConnectionInformation initiatedCallInfoField;
        
        private CSTACommonArguments extensionsField;
        
        public ConnectionID callingDevice {
            get {
                return this.callingDeviceField;
            }
            set {
                this.callingDeviceField = value;
            }
        }
        
        public MediaCallCharacteristics mediaCallCharacteristics {
            get {
                return this.mediaCallCharacteristicsField;
            }
            set {
                this.mediaCallCharacteristicsField = value;
            }
        }
        
        public ConnectionInformation initiatedCallInfo {
            get {
                return this.initiatedCallInfoField;
            }
            set {
                this.initiatedCallInfoField = value;
            }
        }
        
        public CSTACommonArguments extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }
}
