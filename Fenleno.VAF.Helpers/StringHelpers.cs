using System;
using System.Linq;

namespace Fenleno.VAF.Helpers
{
    /// <summary>
    /// Unlike string.TrimStart and string.TrimEnd, these remove at most a given number of leading
    /// or trailing characters.
    /// </summary>
    public static class StringHelpers
    {
        /// <summary>
        /// Removes <paramref name="trimChar"/> from the begining of the input string. The default is a space.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="maxNoOfOccurances">Max number of occurances to remove.</param>
        /// <param name="trimChar">Character to remove (default=space).</param>
        /// <returns>Trimmed string.</returns>
        public static string TrimStart(this string input, int maxNoOfOccurances, char trimChar = ' ')
        {
            // null is rejected before the empty check, so only an empty string is returned
            // unchanged.
            if (input == null)
                throw new ArgumentNullException("input");

            if (maxNoOfOccurances < 0)
                throw new ArgumentOutOfRangeException("maxNoOfOccurances", "Max number of occurances must be greater than or equal to zero.");

            // An empty input or a count of zero returns the same instance.
            if (string.IsNullOrEmpty(input) || maxNoOfOccurances == 0)
                return input;

            for (int i = 0; i < maxNoOfOccurances; i++)
            {
                // StartsWith with a string argument compares using the current thread culture.
                if (string.IsNullOrEmpty(input) || false == input.StartsWith(trimChar.ToString()))
                    break;

                // One character is removed per pass. With a count of 2, "   ab" becomes " ab".
                input = input.Substring(1);
            }

            return input;

        }

        /// <summary>
        /// Removes <paramref name="trimChar"/> from the end of a string. The default is a space.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="maxNoOfOccurances">Max number of occurances to remove.</param>
        /// <param name="trimChar">Character to remove (default=space).</param>
        /// <returns>Trimmed string.</returns>
        public static string TrimEnd(this string input, int maxNoOfOccurances, char trimChar = ' ')
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (maxNoOfOccurances < 0)
                throw new ArgumentOutOfRangeException("maxNoOfOccurances", "Max number of occurances must be greater than or equal to zero.");

            if (string.IsNullOrEmpty(input) || maxNoOfOccurances == 0)
                return input;

            for (int i = 0; i < maxNoOfOccurances; i++)
            {
                // The loop also stops when a shorter string no longer ends with trimChar.
                if (string.IsNullOrEmpty(input) || false == input.EndsWith(trimChar.ToString()))
                    break;

                // With '.' and a count of 2, "ab..." becomes "ab.".
                input = input.Substring(0, input.Length - 1);
            }

            return input;

        }
    }

}
