/*
 * String-to-string dictionary whose ToString renders every pair as key='value' followed by "; ".
 */
using System.Collections.Generic;
using System.Text;

namespace Framework
{
    public class StringStringDictionary : Dictionary<string, string>
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder ();

            if (Count == 0)
            {
                // An empty dictionary yields this fixed message instead of an empty string.
                return "The string dictionary is empty. ";
            }

            foreach (KeyValuePair<string, string> pair in this)
            {
                sb.Append (pair.Key).Append ("='").Append (pair.Value).Append ("'; ");
            }
            return sb.ToString ();
        }
    }
}
