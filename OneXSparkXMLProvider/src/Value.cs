namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A setting value: exactly one of string, int or bool is set; the int and bool ones carry
    /// their Specified flags.
    /// </summary>
    public class Value : XMLObject
    {
        public string stringValue;
        public int intValue;
        public bool intValueSpecified;
        public bool boolValue;
        public bool boolValueSpecified;
    }
}
