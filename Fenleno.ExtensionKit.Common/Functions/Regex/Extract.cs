/*
 * Returns one capture group from one regex match in a text value, with the search starting at a
 * fixed character offset. If the start is past the end, nothing matches, or there are too few
 * matches or groups, the case is traced and an empty string is returned.
 */
using NLog;

namespace Fenleno.ExtensionKit.Common.Functions.Regex
{
	public class Extract : RegexFunction
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private readonly string _regex;
		private readonly int _groupIdx;
		private readonly int _matchIdx;
		private readonly int _start;

		/// <summary>
		/// match and group are zero-based indices, and start is the character offset where matching
		/// begins.
		/// </summary>
		public Extract(string separator, string regex, int match, int group, int start) : base(separator)
		{
			_regex = regex;
			_groupIdx = group;
			_matchIdx = match;
			_start = start;
		}
		public override string Modify(string input)
		{
			// Regex.Matches throws when the start offset exceeds the input length, so that case is
			// handled here as no match.
			if (input.Length < _start)
			{
				_logger.Trace("Regex {Regex} for input string {Input} was not matched.", _regex, input);
				return string.Empty;
			}

			var matches = new System.Text.RegularExpressions.Regex(_regex).Matches(input, _start);

			if (matches.Count < 1)
			{
				_logger.Trace("Regex {Regex} for input string {Input} was not matched.", _regex, input);
				return string.Empty;
			}

			if (matches.Count <= _matchIdx)
			{
				_logger.Trace("Regex {Regex} for input string {Input} returned {NoMatches} matches, but regex is configured to look for match at zero-based index {RegexMatchIdx}.", _regex, input, matches.Count, _matchIdx);
				return string.Empty;
			}

			var match = matches[_matchIdx];
			// Group 0 is the whole match, so a group index of 1 needs a pattern with at least one
			// capture group.
			if (match.Groups.Count <= _groupIdx)
			{
				_logger.Trace("Regex {Regex} for input string {Input} returned {NoMatchedGroups} groups, but regex is configured to look for group at zero-based index {RegexMatchGroupIdx}.", _regex, input, match.Groups.Count, _groupIdx);
				return string.Empty;
			}

			var str = match.Groups[_groupIdx].Value;
			
			_logger.Trace("Regex {Regex} for input string {Input} returned match {Match} at index {RegexMatchGroup}.", _regex, input, str, _groupIdx);

			return str;
		}
	}
}
