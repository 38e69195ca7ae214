/*
 * Keeps one shared instance per phone number type label, so each distinct label maps to a single
 * object that ToString reports back as its upper-cased label.
 */
using System;
using System.Collections.Generic;

namespace Framework
{
    public class PhoneNumberType
    {
        private PhoneNumberType(string label)
        {
            this.label = label;
        }
        public override string ToString()
        {
            return label;
        }
        public static PhoneNumberType GetType(string label)
        {
            // Upper-casing the key makes "home" and "Home" share one entry labelled "HOME"; a null
            // label throws here.
            string key = label.ToUpper();
            PhoneNumberType type;
            if (types.TryGetValue(key, out type))
                return type;
            type = new PhoneNumberType(key);
            types.Add(key, type);
            return type;
        }
        /// <summary>
        /// Static cache shared by all callers; entries are added and never removed.
        /// </summary>
        static Dictionary<string, PhoneNumberType> types = new Dictionary<string, PhoneNumberType>();
        string label;
    }
}
