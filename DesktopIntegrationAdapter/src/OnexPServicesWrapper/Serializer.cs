namespace OnexPServicesWrapper
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Writes a request object as the XML document the server takes (UTF-8, with declaration).
    /// </summary>
    public class Serializer
    {
        public string Serialize(object request)
        {
            XmlSerializer serializer = new XmlSerializer(request.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    serializer.Serialize(writer, request);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
