/*
 * Immutable holder that pairs a regular expression with a substring and minimum, maximum and
 * delete lengths, all fixed at construction and exposed read-only.
 */
using System;
using System.Text.RegularExpressions;

namespace Framework
{
	/*****************************************************************************
		Holds the pattern rule for a pattern to match code, not including the code itself
	 *****************************************************************************/
	public class PatternMatchRule
	{
		Regex pattern;
		string subString;
		int minLength;
		int maxLength;
		int deleteLength;

		/// <summary>
		/// Stores the arguments as given with no checks, so a null pattern or a minLength above
		/// maxLength is kept unchanged.
		/// </summary>
		public PatternMatchRule(Regex pattern, string subString, int minLength, int maxLength, int deleteLength)
		{
			this.pattern = pattern;
			this.subString = subString;
			this.minLength = minLength;
			this.maxLength = maxLength;
			this.deleteLength = deleteLength;
		}

		public Regex Pattern { get { return pattern; } }
		public String SubString { get { return subString; } }
		public int MinLength { get { return minLength; } }
		public int MaxLength { get { return maxLength; } }
		public int DeleteLength { get { return deleteLength; } }
	}
}
