/*
 * Converts SparkXML records to and from XML by reflection over their public instance fields, and
 * offers parsing helpers to subclasses that write their own elements. SerializeProperties writes
 * only a record's child elements, so its caller writes the wrapper; DeserializeProperties takes
 * such child markup, wraps it through ParseFragment and fills the fields. Nested records recurse
 * through WriteValue and ReadValue, and Equals compares the text each record writes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Base of every SparkXML record. Each public field travels as one child element named after
    /// the field; an optional field is left out when its *Specified flag is false, a nested record
    /// is a wrapper element holding its own fields, and an array is the element repeated once per
    /// item. A class may override SerializeProperties and DeserializeProperties to write its
    /// elements itself, as CallSessionInformation does with the helpers below.
    /// </summary>
    public class XMLObject
    {
        private const BindingFlags FieldFlags = BindingFlags.Public | BindingFlags.Instance;

        public virtual void SerializeProperties(XmlTextWriter xmlWriter)
        {
            foreach (FieldInfo field in GetType().GetFields(FieldFlags))
            {
                if (IsSpecifiedFlag(field))
                    continue;
                FieldInfo specified = GetType().GetField(field.Name + "Specified", FieldFlags);
                // A flag like intValueSpecified writes no element of its own, and when it is false
                // its partner is skipped too, so a Value with intValue 5 and intValueSpecified
                // false writes nothing for intValue.
                if (specified != null && !(bool)specified.GetValue(this))
                    continue;
                object value = field.GetValue(this);
                if (value == null)
                    continue;
                if (field.FieldType.IsArray)
                {
                    foreach (object item in (Array)value)
                        WriteValue(xmlWriter, field.Name, item);
                }
                else
                {
                    WriteValue(xmlWriter, field.Name, value);
                }
            }
        }

        public virtual void DeserializeProperties(string sXML)
        {
            XElement parent = ParseFragment(sXML);
            foreach (FieldInfo field in GetType().GetFields(FieldFlags))
            {
                if (IsSpecifiedFlag(field))
                    continue;
                XElement[] elements = parent.Elements(field.Name).ToArray();
                FieldInfo specified = GetType().GetField(field.Name + "Specified", FieldFlags);
                // The flag follows presence: reading only an intValue element into a Value sets
                // intValueSpecified true and boolValueSpecified false.
                if (specified != null)
                    specified.SetValue(this, elements.Length > 0);
                if (field.FieldType.IsArray)
                {
                    Type itemType = field.FieldType.GetElementType();
                    Array items = Array.CreateInstance(itemType, elements.Length);
                    for (int i = 0; i < elements.Length; i++)
                        items.SetValue(ReadValue(itemType, elements[i]), i);
                    // No matching element gives null, so an empty array, which writes no element
                    // at all, reads back as null.
                    field.SetValue(this, elements.Length > 0 ? items : null);
                }
                else if (elements.Length > 0)
                {
                    // Only the first matching element is read; with none, a non-array field keeps
                    // whatever value it had before.
                    field.SetValue(this, ReadValue(field.FieldType, elements[0]));
                }
            }
        }

        /// <summary>
        /// Two records are equal when they are of the same class and write the same elements.
        /// </summary>
        public override bool Equals(object obj)
        {
            XMLObject other = obj as XMLObject;
            if (other == null || other.GetType() != GetType())
                return false;
            // Fields skipped by a false flag or a null value do not count in the comparison.
            return PropertiesToString(this) == PropertiesToString(other);
        }

        public override int GetHashCode()
        {
            // Equal records share one class, so hashing only the class stays consistent with
            // Equals.
            return GetType().GetHashCode();
        }

        /// <summary>
        /// The text of the first child element with this name, or, when that element holds
        /// elements of its own, its inner XML. A missing element gives string.Empty.
        /// </summary>
        protected static string GetElement(string sXML, string sName)
        {
            XElement element = ParseFragment(sXML).Element(sName);
            if (element == null)
                return string.Empty;
            return element.HasElements ? InnerXml(element) : element.Value;
        }

        protected static int GetElementAsInt(string sXML, string sName)
        {
            bool bPresent = false;
            return GetElementAsInt(sXML, sName, ref bPresent);
        }

        protected static int GetElementAsInt(string sXML, string sName, ref bool bPresent)
        {
            XElement element = ParseFragment(sXML).Element(sName);
            bPresent = element != null;
            int value;
            // bPresent is true whenever the element exists, even if its text fails to parse: text
            // 4.2 gives 0 with bPresent true, while " 42 " gives 42 after trimming.
            return (element != null && Int32.TryParse(element.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) ? value : 0;
        }

        protected static UInt64 GetElementAsULong(string sXML, string sName)
        {
            XElement element = ParseFragment(sXML).Element(sName);
            UInt64 value;
            // A missing element, a negative number or text that does not parse gives 0.
            return (element != null && UInt64.TryParse(element.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) ? value : 0;
        }

        protected static bool GetElementAsBool(string sXML, string sName)
        {
            XElement element = ParseFragment(sXML).Element(sName);
            return element != null && ToBool(element.Value);
        }

        protected static void WriteBoolElement(XmlTextWriter xmlWriter, string sName, bool bValue)
        {
            xmlWriter.WriteElementString(sName, bValue ? "true" : "false");
        }

        protected static XElement ParseFragment(string sXML)
        {
            // The wrapper gives one root, so an empty string or several sibling elements parse;
            // markup that is not well-formed makes XElement.Parse throw.
            return XElement.Parse("<fragment>" + sXML + "</fragment>");
        }

        protected static string InnerXml(XElement element)
        {
            // Nodes are joined without formatting, so a nested record's markup reaches
            // DeserializeProperties as written, where ParseFragment wraps it again.
            return string.Concat(element.Nodes().Select(node => node.ToString(SaveOptions.DisableFormatting)));
        }

        private static string PropertiesToString(XMLObject xmlObject)
        {
            using (System.IO.StringWriter text = new System.IO.StringWriter(CultureInfo.InvariantCulture))
            using (XmlTextWriter xmlWriter = new XmlTextWriter(text))
            {
                xmlObject.SerializeProperties(xmlWriter);
                xmlWriter.Flush();
                return text.ToString();
            }
        }

        private bool IsSpecifiedFlag(FieldInfo field)
        {
            // A bool ending in Specified counts as a flag only when its partner field exists;
            // otherwise it is written like any other field.
            return field.FieldType == typeof(bool) && field.Name.EndsWith("Specified")
                && GetType().GetField(field.Name.Substring(0, field.Name.Length - "Specified".Length), FieldFlags) != null;
        }

        private static bool ToBool(string sValue)
        {
            sValue = sValue.Trim();
            // After trimming, only "1" or "true" in any case are true; "yes" or "0" give false.
            return sValue == "1" || sValue.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static void WriteValue(XmlTextWriter xmlWriter, string sName, object value)
        {
            if (value is XMLObject)
            {
                // A nested record becomes a wrapper element named after the field, with its own
                // fields inside.
                xmlWriter.WriteStartElement(sName);
                ((XMLObject)value).SerializeProperties(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            else if (value is bool)
            {
                WriteBoolElement(xmlWriter, sName, (bool)value);
            }
            else if (value is Enum)
            {
                // Enums live in holder classes (MediaType.TYPE, ...) that give their wire names.
                MethodInfo getName = value.GetType().DeclaringType.GetMethod("GetNameFromType");
                // USBDeviceChange.TYPE.ADDED writes an element with the text added; UNDEFINED,
                // which the holders here map to string.Empty, writes an empty element.
                xmlWriter.WriteElementString(sName, (string)getName.Invoke(null, new object[] { value }));
            }
            else
            {
                // Invariant culture keeps numbers independent of the locale: a double 1.5 writes
                // 1.5, never 1,5.
                xmlWriter.WriteElementString(sName, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static object ReadValue(Type type, XElement element)
        {
            if (typeof(XMLObject).IsAssignableFrom(type))
            {
                XMLObject nested = (XMLObject)Activator.CreateInstance(type);
                nested.DeserializeProperties(InnerXml(element));
                return nested;
            }
            if (type == typeof(string))
                return element.Value;
            if (type == typeof(bool))
                return ToBool(element.Value);
            if (type.IsEnum)
                return type.DeclaringType.GetMethod("GetTypeFromName").Invoke(null, new object[] { element.Value.Trim() });
            // Convert.ChangeType throws on text that does not parse, unlike the GetElementAs
            // helpers, which give 0.
            return Convert.ChangeType(element.Value.Trim(), type, CultureInfo.InvariantCulture);
        }
    }
}
