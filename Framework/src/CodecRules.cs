/*
 * Holds an on/off choice for each audio codec and turns those choices into a map of setting
 * strings for the phone engine. A new instance has every codec on and G.729 at its fully enabled
 * level. Merge overwrites all seven choices from another instance, so it replaces the current
 * choices and does not combine them. ToDictionary writes one entry per choice under the key that
 * the given SettingsNameMap supplies, using the codec's default string when the choice is on and
 * codecDisabled when it is off.
 */
using System.Text;

namespace Framework
{
    /// <summary>
    /// Which audio codecs the phone engine offers. Each codec setting is a string: the default
    /// string below turns the codec on (so a codec left out of the configuration is on) and
    /// codecDisabled turns it off; G.729 is off, partly or fully on.
    /// </summary>
    public class CodecRules
    {
        private const string LOGTAG = "CodecRules: ";

        public const string codecISACDefault = "1";
        public const string codecISACSWDefault = "1";
        public const string codecG722Default = "1";
        public const string codecG711Default = "1";
        public const string codecG729PartlyDefault = "1";
        public const string codecG729FullyDefault = "2";
        public const string enableComforNoiseDefault = "1";
        public const string codecDisabled = "0";

        /// <summary>
        /// G.729 is the only codec with three states; each of the others is a bool.
        /// </summary>
        public enum G729TYPE
        {
            G729Disabled,
            G729PartlyEnabled,
            G729FullyEnabled
        }

        /// <summary>
        /// Every codec starts enabled, so a rules object that nothing has changed sends each
        /// codec's "on" string.
        /// </summary>
        public CodecRules()
        {
            ChkEnableISAC = true;
            ChkISACSWBSupport = true;
            ChkEnableG722 = true;
            ChkEnableG711Alaw = true;
            ChkEnableG711mulaw = true;
            ChkEnableG729 = G729TYPE.G729FullyEnabled;
            ChkEnableCN = true;
        }

        public bool ChkEnableISAC { get; set; }

        public bool ChkISACSWBSupport { get; set; }

        public bool ChkEnableG722 { get; set; }

        public bool ChkEnableG711Alaw { get; set; }

        public bool ChkEnableG711mulaw { get; set; }

        public G729TYPE ChkEnableG729 { get; set; }

        public bool ChkEnableCN { get; set; }

        /// <summary>
        /// Every field is copied without any check, so a false or disabled value in updatedRules
        /// turns that codec off here. A null updatedRules throws on the first line, before any
        /// field changes.
        /// </summary>
        public void Merge(CodecRules updatedRules)
        {
            ChkEnableISAC = updatedRules.ChkEnableISAC;
            ChkISACSWBSupport = updatedRules.ChkISACSWBSupport;
            ChkEnableG722 = updatedRules.ChkEnableG722;
            ChkEnableG711Alaw = updatedRules.ChkEnableG711Alaw;
            ChkEnableG711mulaw = updatedRules.ChkEnableG711mulaw;
            ChkEnableG729 = updatedRules.ChkEnableG729;
            ChkEnableCN = updatedRules.ChkEnableCN;
        }

        /// <summary> The settings to send, by the names of the given map. </summary>
        public StringStringDictionary ToDictionary(SettingsNameMap settingsNameMap)
        {
            StringStringDictionary dictionary = new StringStringDictionary();
            dictionary.Add(settingsNameMap.ChkEnableISAC, ChkEnableISAC ? codecISACDefault : codecDisabled);
            dictionary.Add(settingsNameMap.ChkISACSWBSupport, ChkISACSWBSupport ? codecISACSWDefault : codecDisabled);
            dictionary.Add(settingsNameMap.ChkEnableG722, ChkEnableG722 ? codecG722Default : codecDisabled);
            dictionary.Add(settingsNameMap.ChkEnableG711Alaw, ChkEnableG711Alaw ? codecG711Default : codecDisabled);
            dictionary.Add(settingsNameMap.ChkEnableG711mulaw, ChkEnableG711mulaw ? codecG711Default : codecDisabled);
            // G.729 takes one of three strings. For example, G729PartlyEnabled misses the first
            // branch and adds codecG729PartlyDefault under settingsNameMap.ChkEnableG729. Any
            // value other than the two enabled ones falls through to codecDisabled.
            if (ChkEnableG729 == G729TYPE.G729FullyEnabled)
            {
                dictionary.Add(settingsNameMap.ChkEnableG729, codecG729FullyDefault);
            }
            else if (ChkEnableG729 == G729TYPE.G729PartlyEnabled)
            {
                dictionary.Add(settingsNameMap.ChkEnableG729, codecG729PartlyDefault);
            }
            else
            {
                dictionary.Add(settingsNameMap.ChkEnableG729, codecDisabled);
            }
            // Comfort noise is sent with its own default string, enableComforNoiseDefault.
            dictionary.Add(settingsNameMap.ChkEnableCN, ChkEnableCN ? enableComforNoiseDefault : codecDisabled);
            return dictionary;
        }

        public override string ToString()
        {
            // The log line shows the bool choices and the G.729 enum name, such as "G.729:
            // G729FullyEnabled", not the strings that ToDictionary sends.
            StringBuilder sb = new StringBuilder(LOGTAG);
            sb.Append(" ISAC: ").Append(ChkEnableISAC);
            sb.Append(" ISAC SWB: ").Append(ChkISACSWBSupport);
            sb.Append(" G.722: ").Append(ChkEnableG722);
            sb.Append(" G.711 A-law: ").Append(ChkEnableG711Alaw);
            sb.Append(" G.711 mu-law: ").Append(ChkEnableG711mulaw);
            sb.Append(" G.729: ").Append(ChkEnableG729);
            sb.Append(" Comfort noise: ").Append(ChkEnableCN);
            return sb.ToString();
        }
    }
}
