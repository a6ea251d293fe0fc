/*
 * Parses split instructions such as "[1-3, 5][7]" into page groups, in this case [[1,2,3,5],[7]].
 * Each bracketed group is split on commas, ParseToken expands every part into a single page or a
 * range, and the group is then deduplicated and sorted. Text outside brackets is ignored. A single
 * invalid part anywhere discards the whole instruction and returns an empty list, which
 * BuildFixedPointGroups treats as a failed parse.
 */
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf
{
    internal static class SplitInstructionParser
    {
        /// <summary> The logger </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        // match bracketed groups '[ ... ]'
        private static readonly Regex _tokenRegex = new("\\[\\s*([^\\]]+?)\\s*\\]", RegexOptions.Compiled);

        public static List<List<int>> ParseSplitInstruction(string raw)
        {
            // Without an upper page bound, ranges are expanded in full.
            return ParseSplitInstruction(raw, int.MaxValue);
        }

        public static List<List<int>> ParseSplitInstruction(string raw, int maxPage)
        {
            List<List<int>> groups = new();

            if (string.IsNullOrWhiteSpace(raw))
            {
                return groups;
            }

            if (!_tokenRegex.IsMatch(raw))
            {
                Log.Warn($"Error parsing input property text, no valid groups found in input.");
                return groups;
            }

            // Groups accumulate in this list, while the separate empty groups list is what gets
            // returned on failure, so an abort never hands back groups parsed earlier.
            var result = new List<List<int>>();

            var matches = _tokenRegex.Matches(raw);
            foreach (Match mGrp in matches)
            {
                // content inside [..]
                string content = mGrp.Groups[1].Value;

                var group = new List<int>();
                foreach (var part in content.Split(','))
                {
                    var tokens = ParseToken(part, maxPage).ToList();

                    if (!tokens.Any()) // abort if no valid token
                    {
                        Log.Warn($"Invalid token '{part}' in group [{content}]. Parsing aborted.");
                        return groups;
                    }

                    group.AddRange(tokens);
                }

                //ensure distinct and ordered
                group = group.Distinct().OrderBy(i => i).ToList();

                if (group.Any())
                {
                    result.Add(group);
                }
            }

            return result;
        }

        private static IEnumerable<int> ParseToken(string token)
        {
            return ParseToken(token, int.MaxValue);
        }

        /// <summary>
        /// Returns nothing for an empty or malformed token, which the caller treats as an abort.
        /// Negative numbers are rejected: "-3" contains a dash and splits into a single part.
        /// </summary>
        private static IEnumerable<int> ParseToken(string token, int maxPage)
        {
            token = token.Trim();
            if (string.IsNullOrEmpty(token))
            {
                Log.Warn("SplitInstructionParser: Page token is empty.");
                yield break;
            }

            if (token.Contains('-')) // range, eg. 3-5
            {
                // Splitting into at most two parts turns "3-5-7" into "3" and "5-7", and the
                // second part then fails int parsing.
                var parts = token.Split(new[] { '-' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2
                    || !int.TryParse(parts[0], out var start)
                    || !int.TryParse(parts[1], out var end)
                    || start <= 0 || end < start)
                {
                    Log.Warn($"Invalid page range '{token}'. Expected format like '3-5'.");
                    yield break;
                }

                // pages beyond maxPage are not expanded; the start page is kept so the token stays valid
                int upper = System.Math.Min(end, System.Math.Max(start, maxPage));
                // Example with maxPage 5: "3-8" yields 3, 4, 5, while "8-10" yields only 8. The
                // long counter keeps i++ from overflowing when upper is int.MaxValue.
                for (long i = start; i <= upper; i++)
                {
                    yield return (int)i;
                }
            }
            else // Single page number
            {
                // Single page numbers are not capped by maxPage; pages beyond the document are
                // removed by the caller.
                if (int.TryParse(token, out var num) && num > 0)
                {
                    yield return num;
                }
                else
                {
                    Log.Warn($"SplitInstructionParser: Invalid page number '{token}'. Must be a positive integer.");
                }
            }
        }
    }
}
