using System;
using System.Text;

namespace Framework
{
    /// <summary>
    /// Splits a dialled string into E164 (a part beginning with '+'), Ext (a part without '+') and
    /// the trailing '#' codes Hash/ExtHash. Original is rebuilt as TEL, the cleaned number, EXT,
    /// then the cleaned extension.
    /// </summary>
    public class TelString : Tel
    {
        private const string LOGTAG = "TelString: ";
        private const string EXT = "x";

        // Private ctor prevents instantiation with no parameters, thereby forcing
        // caller to initialize from an existing Tel object.
        private TelString()
        { }

        public TelString(Tel tel)
            : base(tel)
        { }

        public TelString(string number)
        {
            SetTelFromString(number, true);
        }

        /// <summary>
        /// Clone method.
        /// </summary>
        /// <param name="tel">Tel instance to be cloned.</param>
        /// <remarks>
        /// We can't use standard Clone interface since .NET doesn't allow
        /// us to specify that the result should be of a subclass.
        /// </remarks>
        public static TelString Clone(Tel tel)
        {
            return new TelString(tel);
        }

        /// <summary>
        /// Parses a raw telephone number string to fill in its instance fields.
        /// </summary>
        /// <param name="number">String to parse into a telephone number.</param>
        /// <param name="updateOriginal">If true, synchronize Original with all other propertie. If false, leave Original alone.</param>
        /// <remarks>
        /// Do not add or remove space/separator characters from original data,
        /// as this data is used to reconstruct a phone.
        /// </remarks>
        private void SetTelFromString(string number, bool updateOriginal)
        {
            string ext;
            string hash;
            StringBuilder origTel = new StringBuilder();
            int index;
            // Reset first, so any part absent from the input stays null.
            E164 = null;
            Hash = null;
            Ext = null;
            ExtHash = null;

            if (!string.IsNullOrEmpty(number))
            {
                // Remove leading and trailing whitespace to allow
                // for simple reconstruction of the number if needed.
                number = number.Trim();
                // Extract extension.
                index = number.IndexOf(EXT, StringComparison.OrdinalIgnoreCase);
                // The first "x" in any case splits the string. For "123x45" the index is 3: "123"
                // goes to CleanNum and "x45" to CleanExt.
                if (0 <= index)
                {
                    ext = null;
                    string cleanExt = CleanExt(number.Substring(index));
                    if (!string.IsNullOrEmpty(cleanExt))
                    {
                        origTel.Append(AddinURI.EXT);
                        origTel.Append(cleanExt);
                    }

                    int hashIdx = cleanExt.IndexOf('#');
                    // Everything from the first '#' on is kept as the trailing code, separate from
                    // the digits.
                    if (0 <= hashIdx)
                    {
                        ext = cleanExt.Substring(hashIdx);
                    }

                    if (-1 == hashIdx)
                    {
                        hashIdx = cleanExt.Length;
                    }
                    // A part that is only a trailing code sets nothing but that code's text is
                    // dropped.
                    if (0 < hashIdx)
                    {
                        string norExt = Normalize(cleanExt.Substring(0, hashIdx));
                        // An extension beginning with '+' is stored as E164. It wins over the
                        // number part, which fills E164 or Ext only when still empty.
                        if (norExt.StartsWith("+"))
                        {
                            E164 = norExt;
                            Hash = ext;
                        }
                        else
                        {
                            Ext = norExt;
                            ExtHash = ext;
                        }
                    }
                }
                // With no "x", the whole string is the number part.
                if (-1 == index)
                {
                    index = number.Length;
                }
                // Extract remaining parts of number.
                if (0 < index)
                {
                    hash = null;
                    string cleanNum = CleanNum(number.Substring(0, index));
                    if (!string.IsNullOrEmpty(cleanNum))
                    {
                        // Inserted at the front because the number part is parsed after the
                        // extension but comes first in Original.
                        origTel.Insert(0, cleanNum);
                    }

                    int hashIdx = cleanNum.IndexOf('#');
                    if (0 <= hashIdx)
                    {
                        hash = cleanNum.Substring(hashIdx);
                    }

                    if (-1 == hashIdx)
                    {
                        hashIdx = cleanNum.Length;
                    }
                    if (0 < hashIdx)
                    {
                        string norNum = Normalize(cleanNum.Substring(0, hashIdx));
                        if (norNum.StartsWith("+"))
                        {
                            if (string.IsNullOrEmpty(E164))
                            {
                                E164 = norNum;
                                Hash = hash;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(Ext))
                            {
                                Ext = norNum;
                                ExtHash = hash;
                            }
                        }
                    }
                }
            }

            SetVal(updateOriginal);
            if (updateOriginal == true)
            {
                // Update Origin
                if (origTel.Length > 0)
                {
                    origTel.Insert(0, TEL);
                }
                Original = origTel.ToString();
            }
        }
    }
}
