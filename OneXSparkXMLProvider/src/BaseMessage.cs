using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A whole SparkXML message: its root element is named after the class
    /// (&lt;LoginResponse&gt;...&lt;/LoginResponse&gt;) and holds the fields as XMLObject writes
    /// them. ToString gives the message as it is sent, without an XML declaration.
    /// </summary>
    public class BaseMessage : XMLObject
    {
        public void Deserialize(string sXML)
        {
            DeserializeProperties(InnerXml(XElement.Parse(sXML)));
        }

        public override string ToString()
        {
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            using (XmlTextWriter xmlWriter = new XmlTextWriter(text))
            {
                xmlWriter.WriteStartElement(GetType().Name);
                SerializeProperties(xmlWriter);
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
                return text.ToString();
            }
        }
    }
}
