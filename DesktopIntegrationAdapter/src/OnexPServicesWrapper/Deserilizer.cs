namespace OnexPServicesWrapper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Reads a server document into the class whose XML root element has the given name (the
    /// class name where the root names none). Gives null when no class has that name or the
    /// document is not one of it, e.g. an empty reply.
    /// </summary>
    public class Deserilizer
    {
        private static Dictionary<string, Type> rootTypes;
        private static readonly object lockObject = new object();

        public object Deserlize(string typeName, string xml)
        {
            Type type;
            if (string.IsNullOrEmpty(xml) || !RootTypes.TryGetValue(typeName, out type))
            {
                return null;
            }
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    return serializer.CanDeserialize(reader) ? serializer.Deserialize(reader) : null;
                }
            }
            catch (XmlException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static Dictionary<string, Type> RootTypes
        {
            get
            {
                lock (lockObject)
                {
                    if (rootTypes == null)
                    {
                        rootTypes = new Dictionary<string, Type>();
                        foreach (Type type in typeof(Deserilizer).Assembly.GetTypes())
                        {
                            XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute));
                            if (root != null)
                            {
                                rootTypes[string.IsNullOrEmpty(root.ElementName) ? type.Name : root.ElementName] = type;
                            }
                        }
                    }
                    return rootTypes;
                }
            }
        }
    }
}
