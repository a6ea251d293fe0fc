using System;

namespace Fenleno.VAF.Helpers.Helpers
{
    /// <summary>
	/// An object that provides various helper methods for working with <see cref="string"/>.
	/// </summary>
    public static class StringHelpers
    {        
        /// <summary>
        /// Removes up to a maximum number of matching characters from the beginning of the current string.
        /// </summary>
        /// <param name="input">The string.</param>
        /// <param name="maxNoOfOccurances">The end trim counter.</param>
        /// <param name="trimChar">The character to trim.</param>
        public static string TrimStart(this string input, int maxNoOfOccurances, char trimChar = ' ')
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Negative counts are rejected before the empty-string shortcut, so an empty string
            // with a negative count still throws.
            if (maxNoOfOccurances < 0)
                throw new ArgumentOutOfRangeException(nameof(maxNoOfOccurances), "Max number of occurances must be greater than or equal to zero.");

            if (String.IsNullOrEmpty(input) || maxNoOfOccurances == 0)
                return input;

            // At most maxNoOfOccurances characters are removed, e.g. "   a" with 2 gives " a".
            for (int i = 0; i < maxNoOfOccurances; i++)
            {
                // Stops at the first other character, so the count is an upper bound, not an exact
                // amount.
                if (String.IsNullOrEmpty(input) || !input.StartsWith(trimChar.ToString()))
                    break;

                input = input.Substring(1);
            }

            return input;
        }

        /// <summary>
        /// Removes up to a maximum number of matching characters from the end of the current string.
        /// </summary>
        /// <param name="input">The string.</param>
        /// <param name="maxNoOfOccurances">The end trim counter.</param>
        /// <param name="trimChar">The character to trim.</param>
        public static string TrimEnd(this string input, int maxNoOfOccurances, char trimChar = ' ')
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (maxNoOfOccurances < 0)
                throw new ArgumentOutOfRangeException(nameof(maxNoOfOccurances), "Max number of occurances must be greater than or equal to zero.");

            if (String.IsNullOrEmpty(input) || maxNoOfOccurances == 0)
                return input;

            // Same bound from the end, e.g. "a   " with 2 gives "a ".
            for (int i = 0; i < maxNoOfOccurances; i++)
            {
                if (String.IsNullOrEmpty(input) || !input.EndsWith(trimChar.ToString()))
                    break;

                input = input.Substring(0, input.Length - 1);
            }

            return input;
        }
    }
}
