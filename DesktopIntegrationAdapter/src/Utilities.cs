namespace DesktopIntegration.Adapter
{
    using System;

    /// <summary>
    /// General Utility class
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Converts the input string into hexadecimal string
        /// </summary>
        /// <param name="str">input string</param>
        /// <returns>Hexa decimal string</returns>
        public static string ConvertToHex(string str)
        {
            string hexValues = string.Empty;
            char[] charValues = str.ToCharArray();
            int hexOutput;
            foreach (char charValue in charValues)
            {

                // Each UTF-16 code unit is written with no padding, so the width varies: "A\n"
                // gives "41A". An empty string gives "", and a null string throws here.
                hexOutput = Convert.ToInt32(charValue); // get char int and else assign to int
                hexValues += string.Format("{0:X}", hexOutput); // HEX FORMAT WITHOUT 0x
            }
            return hexValues;
        }
    }
}
