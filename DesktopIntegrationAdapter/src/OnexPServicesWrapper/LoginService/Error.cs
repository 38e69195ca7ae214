/*
 * Holds an error reply as an Error root element with errorCode and errorValue, which
 * LoginService's Deserilizer reads; both children are unqualified.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class Error {

        private OpenApiErrorCode errorCodeField;

        private string errorValueField;

        /// <summary>
        /// Has no Specified flag, so a reply without errorCode reads as NONE; a code text not in
        /// OpenApiErrorCode makes the whole reading throw, and Deserlize then returns null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OpenApiErrorCode errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string errorValue {
            get {
                return this.errorValueField;
            }
            set {
                this.errorValueField = value;
            }
        }
    }
}
