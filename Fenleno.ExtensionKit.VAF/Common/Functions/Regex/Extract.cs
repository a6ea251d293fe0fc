/*
 * Returns the text of one regex match from an input string. The match is chosen by its position in
 * the list of matches found from a configured start offset. An empty string is returned when the
 * input is shorter than that offset, nothing matches or there are too few matches. Each outcome is
 * logged at verbose level.
 */
using System.Text.RegularExpressions;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common.Functions.Text;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Regex
{
    public class Extract : RegexFunction
    {
        private readonly string regexString;
        private readonly int matchIndex;
        private readonly int startIndex;

        public Extract(string separator, string regex, int group, int start) : base(separator)
        {
            this.regexString = regex;
            this.matchIndex = group;
            this.startIndex = start;
        }

        public override string Modify(string input)
        {
            // The Regex is built from the stored pattern on each call, so an invalid pattern
            // throws only when Modify runs. A null input throws on the Length check below.
            var regex = new System.Text.RegularExpressions.Regex(this.regexString);
            if (input.Length < this.startIndex)
            {
                Log.Verbose("Regex {Regex} for input string {Input} was not matched.", this.regexString, input);
                return string.Empty;
            }

            // Matching starts at startIndex, but matches are still counted within the whole
            // string: for \d+ on "a1b22c333" with start 2, the matches are "22" and "333", so
            // index 1 returns "333".
            var matches = regex.Matches(input, this.startIndex);

            if (matches.Count < 1)
            {
                Log.Verbose("Regex {Regex} for input string {Input} was not matched.", this.regexString, input);
                return string.Empty;
            }

            // matchIndex is a zero-based index into the list of matches, not a capture group; with
            // 2 matches, index 2 yields an empty string.
            if (matches.Count <= this.matchIndex)
            {
                Log.Verbose("Regex {Regex} for input string {Input} returned {NoMatches}, but regex is configured to look for match at index {RegexMatchGroup}.", this.regexString, input, matches.Count, this.matchIndex);
                return string.Empty;
            }

            var result = matches[this.matchIndex].Value;
            Log.Verbose("Regex {Regex} for input string {Input} returned match {Match} at index {RegexMatchGroup}.", this.regexString, input, result, this.matchIndex);
            return result;
        }
    }
}
