/*
 * Holds SRTP media-encryption settings: whether SRTP is enabled, whether encryption is selected,
 * and two cipher codes from the ciphers table, where SRTP_None means no encryption. SetConfig
 * parses a comma-separated code list into these fields, Merge copies another instance, and
 * ToDictionary writes them back as a code list under the media encryption setting name. The
 * setters tie the fields together, so cipher one must be set before cipher two.
 */
using System;
using System.Text;

namespace Framework
{
    public class SecurityRules
    {
        private const string LOGTAG = "SecurityRules: ";

        private bool isEncryptionSelected;

        private bool isSRTPEnabled;

        public bool IsSRTPEnabled
        {
            get
            {
                return isSRTPEnabled;
            }
            set
            {
                isSRTPEnabled = value;
            }
        }

        public bool IsEncryptionSelected
        {
            get
            {
                return isEncryptionSelected;
            }
            set
            {
                // Encryption can be selected only while SRTP is enabled; setting true with SRTP
                // off stores false.
                isEncryptionSelected = (value && IsSRTPEnabled);
            }
        }

        private static readonly StringIntDictionary ciphers = new StringIntDictionary
        {
            { "SRTP_AESCM128_HMAC80", 1 },
            { "SRTP_AESCM128_HMAC32", 2 },
            { "SRTP_AESCM128_HMAC80_Unauth", 3 },
            { "SRTP_AESCM128_HMAC32_Unauth", 4 },
            { "SRTP_AESCM128_HMAC80_Unenc", 5 },
            { "SRTP_AESCM128_HMAC32_Unenc", 6 },
            { "SRTP_AESCM128_HMAC80_Unenc_Unauth", 7 },
            { "SRTP_AESCM128_HMAC32_Unenc_Unauth", 8 },
            { "SRTP_None", 9 }
        };

        public StringIntDictionary Ciphers
        {
            get
            {
                return ciphers;
            }
        }

        public int ActiveCipherOne
        {
            get
            {
                return activeCipherOne;
            }
            set
            {
                // With SRTP on, cipher one also decides encryption: SRTP_None turns it off, any
                // other code turns it on. With SRTP off the value is ignored and SRTP_None stored.
                if (IsSRTPEnabled)
                {
                    activeCipherOne = value;
                    IsEncryptionSelected = (value != ciphers["SRTP_None"]);
                }
                else
                {
                    activeCipherOne = ciphers["SRTP_None"];
                }
            }
        }

        public int ActiveCipherTwo
        {
            get
            {
                return activeCipherTwo;
            }
            set
            {
                // Reads IsEncryptionSelected, which the cipher one setter updates, so cipher one
                // must be set first; without encryption selected, SRTP_None is stored.
                activeCipherTwo = (IsEncryptionSelected ? value : ciphers["SRTP_None"]);
            }
        }

        private int activeCipherOne = ciphers["SRTP_None"];

        private int activeCipherTwo = ciphers["SRTP_None"];

        public SecurityRules()
        {
        }

        public void SetConfig(string SRTPparam)
        {
            // An empty string or the SRTP_None code alone disables SRTP and resets both ciphers.
            if (SRTPparam.Equals(string.Empty) || SRTPparam.Equals(Ciphers["SRTP_None"].ToString()))
            {
                isSRTPEnabled = false;
                isEncryptionSelected = false;
                ActiveCipherOne = Ciphers["SRTP_None"];
                ActiveCipherTwo = Ciphers["SRTP_None"];
                return;
            }
            // The flags are set directly first so the setters below see SRTP enabled.
            isEncryptionSelected = true;
            isSRTPEnabled = true;
            string[] entries = SRTPparam.Split(new char[] { ',' });
            bool cipherOneSet = false;
            bool cipherTwoSet = false;
            // Takes the first two entries that parse as integers, skipping others, and stops once
            // both are set. Example: "1,x,2,9" gives cipher one 1 and cipher two 2. A single code
            // leaves cipher two at its current value, and a first code of SRTP_None forces cipher
            // two to SRTP_None.
            for (int index = 0; index < entries.Length && (!cipherOneSet || !cipherTwoSet); index++)
            {
                int cipher = 0;
                if (int.TryParse(entries[index], out cipher))
                {
                    if (!cipherOneSet)
                    {
                        ActiveCipherOne = cipher;
                        cipherOneSet = true;
                    }
                    else if (!cipherTwoSet)
                    {
                        ActiveCipherTwo = cipher;
                        cipherTwoSet = true;
                    }
                }
            }
        }

        public void Merge(SecurityRules updatedRules)
        {
            // Copies fields straight across, bypassing the setter rules, so the result mirrors
            // updatedRules exactly.
            isSRTPEnabled = updatedRules.isSRTPEnabled;
            isEncryptionSelected = updatedRules.IsEncryptionSelected;
            activeCipherOne = updatedRules.ActiveCipherOne;
            activeCipherTwo = updatedRules.ActiveCipherTwo;
        }

        public StringStringDictionary ToDictionary(SettingsNameMap settingsNameMap)
        {
            StringStringDictionary stringStringDictionary = new StringStringDictionary();
            string text = string.Empty;
            // Examples with SRTP_None as 9: ciphers 1 and 2 give "1,2,9"; 1 and 1 give "1,9"; 1
            // and 9 give "1,9"; 9 first gives "9" alone. SRTP_None is appended only when both
            // ciphers are real codes.
            if (IsSRTPEnabled)
            {
                if (ActiveCipherOne == ActiveCipherTwo)
                {
                    text += ActiveCipherOne;
                }
                else
                {
                    text += ActiveCipherOne;
                    if (ActiveCipherOne != ciphers["SRTP_None"])
                    {
                        text += ",";
                        text += ActiveCipherTwo;
                    }
                }
                if (ActiveCipherOne != ciphers["SRTP_None"] && ActiveCipherTwo != ciphers["SRTP_None"])
                {
                    text += ",";
                    text += ciphers["SRTP_None"];
                }
            }
            else
            {
                text += ciphers["SRTP_None"];
            }
            stringStringDictionary.Add(settingsNameMap.MediaEncryptionParameters, text);
            return stringStringDictionary;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(LOGTAG);
            // Prints IsEncryptionSelected under the SRTP label; cipher codes appear only when it
            // is true.
            stringBuilder.Append(" Enable SRTP: " + IsEncryptionSelected.ToString());
            if (IsEncryptionSelected)
            {
                stringBuilder.Append(" Cipher 1: " + ActiveCipherOne.ToString());
                stringBuilder.Append(" Cipher 2: " + ActiveCipherTwo.ToString());
            }
            return stringBuilder.ToString();
        }
    }
}
