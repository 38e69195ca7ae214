using System.Collections.Generic;
using System.Text.RegularExpressions;
using Framework;
using Xunit;

namespace LyncAddin.Tests
{
    /// <summary>
    /// Dialling: a number the user types goes through TelString and the dialling rules to the form
    /// that is dialled, and incoming numbers are normalized to E.164.
    /// </summary>
    public class DiallingTests
    {
        private static DiallingRules NorthAmericanRules()
        {
            DiallingRules rules = new DiallingRules(new List<PatternMatchRule>(), new List<PatternMatchRule>());
            rules.OutsideLinePrefix = "9";
            rules.CountryCode = "1";
            rules.AreaCode = "613";
            rules.LongDistancePrefix = "1";
            rules.InternationalPrefix = "011";
            rules.ExtensionLengths = "4";
            rules.NationalLengths = "10";
            return rules;
        }

        [Fact]
        public void NumberIsNormalizedForDialing()
        {
            DiallingRules rules = NorthAmericanRules();
            Assert.Equal("+16135551234", rules.NormalizeUri("6135551234", true));
            Assert.Equal("+442071234567", rules.NormalizeUri("011442071234567", true));
            Assert.Equal("1234", rules.NormalizeToDialable("1234"));

            // A number in the user's own area is dialled locally, others with the long distance prefix.
            Assert.Equal("95551234", rules.NormalizeToDialable("+16135551234"));
            Assert.Equal("914165551234", rules.NormalizeToDialable("+14165551234"));
            Assert.Equal("9011442071234567", rules.NormalizeToDialable("+442071234567"));

            // The number a user types, as the IP Office dials it.
            Tel.MyNumber = new TelURI("tel:+16135550000;ext=2000");
            Tel.MyDiallingRules = rules;
            Assert.Equal("914165551234", new TelString("(416) 555-1234").IPODialableNumber);

            // A number made before the dialling rules change is built again with the new rules,
            // so it matches one made after.
            Tel kept = new TelURI("tel:5551234");
            DiallingRules torontoRules = NorthAmericanRules();
            torontoRules.AreaCode = "416";
            Tel.MyDiallingRules = torontoRules;
            Assert.Equal("tel:+14165551234", kept.Uri);
            Assert.Equal(new TelURI("tel:5551234"), kept);
        }

        [Fact]
        public void PatternRuleAppliesOnlyWhenItMatches()
        {
            List<PatternMatchRule> outgoing = new List<PatternMatchRule>
            {
                new PatternMatchRule(new Regex("^\\+1613"), "9", 12, 12, 5),
            };
            DiallingRules rules = new DiallingRules(outgoing, new List<PatternMatchRule>());
            Assert.Equal("95551234", rules.NormalizeToDialable("+16135551234"));
            // No rule matches: the built-in rules take over.
            Assert.Equal("+442071234567", rules.NormalizeUri("+442071234567", true));
            Assert.Equal(string.Empty, rules.NormalizeOutgoingUsingPatternMatch("+442071234567"));

            // The delete length is taken off the number as typed, separators and all, and the rest
            // is kept whole.
            List<PatternMatchRule> dashed = new List<PatternMatchRule>
            {
                new PatternMatchRule(new Regex("^\\+1-"), "9", 12, 12, 3),
            };
            Assert.Equal("9613-555-1234", new DiallingRules(dashed, new List<PatternMatchRule>()).NormalizeToDialable("+1-613-555-1234"));
        }

        [Fact]
        public void EmptyNumberStaysEmpty()
        {
            DiallingRules rules = NorthAmericanRules();
            Assert.Equal(string.Empty, rules.NormalizeToDialable(string.Empty));
        }
    }
}
