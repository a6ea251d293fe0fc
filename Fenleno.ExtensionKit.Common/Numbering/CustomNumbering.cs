/*
 * Holds a text counter and steps one regex-selected part of it up or down. Increment and Decrement
 * take a step string in args[0] and a regex in args[1], find the first match in ValueStr and
 * rewrite only that match. A plain integer is stepped and wrapped between IntegerMinValue and
 * IntegerMaxValue, a run of Charset letters is treated as a base-26 number, and a
 * letters-then-digits run steps the digits and carries into the letters. The result is stored back
 * in ValueStr, so each call builds on the previous one, and NumberFormat controls the zero padding
 * of any digits produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.Common.Numbering
{
    public class CustomNumbering : INumbering
    {
        /// <summary>
        /// Alphabet for the letter arithmetic: a letter's value is its index, so 'A' is zero and
        /// serves as the padding letter. IsValidString checks matches against it, while the
        /// letters-then-digits regex is fixed to A-Z.
        /// </summary>
        public static string Charset = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private string valueStr;

        public string ValueStr
        {
            get
            {
                return this.valueStr;
            }
            set
            {
                this.valueStr = value;
            }
        }

        private string numberFormat;

        /// <summary>
        /// Returns the same string as ValueStr and ToString.
        /// </summary>
        public object Value
        {
            get
            {
                return this.ValueStr;
            }
        }

        public string NumberFormat
        {
            get
            {
                return this.numberFormat;
            }
            set
            {
                this.numberFormat = value;
            }
        }

        private int integerMinValue;

        public int IntegerMinValue
        {
            get
            {
                return this.integerMinValue;
            }
            set
            {
                this.integerMinValue = value;
            }
        }

        private int integerMaxValue;

        public int IntegerMaxValue
        {
            get
            {
                return this.integerMaxValue;
            }
            set
            {
                this.integerMaxValue = value;
            }
        }

        public CustomNumbering(
           string valueStr,
           string numberFormat,
           int integerMinValue,
           int integerMaxValue)
        {
            this.ValueStr = valueStr;
            this.IntegerMaxValue = integerMaxValue;
            this.IntegerMinValue = integerMinValue;
            this.NumberFormat = numberFormat;
        }

        public override string ToString()
        {
            return this.ValueStr;
        }

        /// <summary>
        /// args[0] is the step and args[1] the regex, and fewer than two args throws on the array
        /// index. Example with min 1, max 999 and format "000": "INV-999" with args ("1", @"\d+")
        /// gives 1000, which exceeds the max and wraps to 1, written as "INV-001".
        /// </summary>
        public void Increment(params string[] args)
        {
            string incrementValue = args[0];
            string incrementPartRegex = args[1];

            if (string.IsNullOrWhiteSpace(incrementPartRegex))
                throw new ArgumentException("Invalid increment part regex.", "incrementPartRegex");

            if (string.IsNullOrWhiteSpace(this.ValueStr))
                throw new Exception("Value not set.");

            if (!int.TryParse(incrementValue, out int step))
                throw new ArgumentException("Invalid string. Increment step should be a positive integer number.", "step");

            var r = new Regex(incrementPartRegex);
            bool isMatch;

            // Each branch breaks, so the body runs once, and a regex that does not match throws
            // instead of looping.
            do
            {
                isMatch = r.IsMatch(this.ValueStr);

                if (!isMatch)
                    throw new Exception("Increment part regex not matched.");

                string matchResult = r.Match(this.ValueStr).Value;
                string incrementStr;

                if (int.TryParse(matchResult, out int incrementInt))
                {
                    incrementInt += step;
                    // Any overshoot resets to exactly IntegerMinValue and the surplus is not
                    // carried, so with max 999, 998 + 5 gives the min.
                    incrementInt = incrementInt > this.IntegerMaxValue ? IntegerMinValue : incrementInt;
                    // count: 1 rewrites only the first match, the same one read above, and leaves
                    // later matches untouched.
                    this.ValueStr = r.Replace(this.ValueStr, incrementInt.ToString(this.NumberFormat), count: 1);

                    break;
                }
                else if (IsValidString(matchResult, CustomNumbering.Charset, out IEnumerable<int> indices))
                {
                    // Reached when the match is not an integer but every character is in Charset,
                    // e.g. "AZ" + 1 gives "BA".
                    string incrResult = IncrementString(matchResult, step);

                    this.ValueStr = r.Replace(this.ValueStr, incrResult, count: 1);

                    break;
                }
                else
                {
                    // A mixed match such as "AB99" steps its digits and carries into its letters.
                    incrementStr = IncrementStringAndNumbers(matchResult, step);
                    this.ValueStr = r.Replace(this.ValueStr, incrementStr, count: 1);

                    break;
                }
            }
            while (isMatch);

            if (string.IsNullOrWhiteSpace(this.ValueStr))
                throw new Exception("Increment part regex did not match valid input.");
        }

        /// <summary>
        /// Mirrors Increment with the step negated for letter parts. An integer part below
        /// IntegerMinValue wraps to IntegerMaxValue, e.g. with min 1, max 999 and format "000",
        /// "001" - 1 gives 0, which wraps to "999".
        /// </summary>
        public void Decrement(params string[] args)
        {
            string decrementValue = args[0];
            string decrementPartRegex = args[1];

            if (string.IsNullOrWhiteSpace(decrementPartRegex))
                throw new ArgumentException("Invalid decrement part regex.", "incrementPartRegex");

            if (string.IsNullOrWhiteSpace(this.ValueStr))
                throw new Exception("Value not set.");

            if (!int.TryParse(decrementValue, out int step))
                throw new ArgumentException("Invalid string. Decrement step should be a positive integer number.", "step");

            var r = new Regex(decrementPartRegex);
            bool isMatch;

            do
            {
                isMatch = r.IsMatch(this.ValueStr);

                if (!isMatch)
                    throw new Exception("Decrement part regex not matched.");

                string matchResult = r.Match(this.ValueStr).Value;
                string incrementStr;

                if (int.TryParse(matchResult, out int decrementInt))
                {
                    decrementInt -= step;
                    decrementInt = decrementInt < this.IntegerMinValue ? this.IntegerMaxValue : decrementInt;
                    this.ValueStr = r.Replace(this.ValueStr, decrementInt.ToString(this.NumberFormat), count: 1);

                    break;
                }
                else if (IsValidString(matchResult, CustomNumbering.Charset, out IEnumerable<int> indices))
                {
                    string incrResult = IncrementString(matchResult, -step);

                    this.ValueStr = r.Replace(this.ValueStr, incrResult, count: 1);

                    break;
                }
                else
                {
                    incrementStr = IncrementStringAndNumbers(matchResult, -step);
                    this.ValueStr = r.Replace(this.ValueStr, incrementStr, count: 1);

                    break;
                }
            }
            while (isMatch);

            if (string.IsNullOrWhiteSpace(this.ValueStr))
                throw new Exception("Decrement part regex did not match valid input.");
        }

        /// <summary>
        /// Steps the digits after the leading letters. On overflow the digits reset to
        /// IntegerMinValue and the letters advance by one; on underflow they reset to
        /// IntegerMaxValue and the letters go back by one. With max 99, min 0 and format "00",
        /// "AB99" + 1 gives "AC00". Returns null when the input has no letters-then-digits pair.
        /// </summary>
        private string IncrementStringAndNumbers(string input, int step)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            var parts = TryGetCharAndNumPart(input, out string charPart, out int? numPart);

            // Both parts come from the first uppercase-letters-then-digits run in the input, and
            // any text around that run is not kept in the returned value, which replaces the whole
            // match.
            if (charPart != null && numPart.HasValue)
            {
                var newNumPart = numPart;

                newNumPart = newNumPart + step;

                // A carry moves the letters by exactly one, whatever the step size.
                if (newNumPart > IntegerMaxValue)
                {
                    newNumPart = IntegerMinValue;
                    charPart = IncrementString(charPart);
                }
                else if (newNumPart < IntegerMinValue)
                {
                    newNumPart = IntegerMaxValue;
                    charPart = IncrementString(charPart, -1);
                }

                return $"{charPart}{newNumPart.Value.ToString(this.NumberFormat)}";
            }

            return null;
        }

        /// <summary>
        /// Returns true whenever no exception occurs, even when the input has no
        /// letters-then-digits run; both outputs are then null, so callers test the outputs rather
        /// than the result. A null input makes Regex.Match throw, which is caught and returns
        /// false.
        /// </summary>
        public static bool TryGetCharAndNumPart(string input, out string charPart, out int? numPart)
        {
            try
            {
                var match = new Regex(@"([A-Z]+)(\d+)").Match(input);
                charPart = GetCharPart(match);
                numPart = GetDigitPart(match);

                return true;
            }
            catch (Exception ex)
            {
                charPart = null;
                numPart = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the letter run of the first match, or null when nothing matches or the input is
        /// null.
        /// </summary>
        public static string TryGetCharPart(string input)
        {
            try
            {
                var match = new Regex(@"([A-Z]+)(\d+)").Match(input);
                return GetCharPart(match);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private static string GetCharPart(Match match)
        {
            if (match == null || !match.Success || match.Groups.Count < 3)
                return null;

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Returns the digit run of the first letters-then-digits match as an int, or null when
        /// nothing matches or the input is null.
        /// </summary>
        public static int? TryGetDigitPart(string input)
        {
            try
            {
                var match = new Regex(@"([A-Z]+)(\d+)").Match(input);
                return GetDigitPart(match);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private static int? GetDigitPart(Match match)
        {
            if (match == null || !match.Success || match.Groups.Count < 3)
                return null;

            var numDigPart = match.Groups[2].Value;

            // Digit runs too long for int, such as "A99999999999", fail TryParse and give null
            // before Convert.ToInt32 is reached.
            if (numDigPart != null && !int.TryParse(numDigPart, out int resultInt))
                return null;

            return Convert.ToInt32(numDigPart);
        }

        /// <summary>
        /// Reads the letters as a base-N number (N = Charset length, 'A' = 0), adds step and writes
        /// the sum back in the same base, left-padded with 'A' to the input's length. "AZ" is
        /// 0*26+25 = 25, plus 1 is 26, which the loop emits as 'A' then 'B', giving "BA". "ZZ" + 1
        /// = 676 needs three letters and throws, since the width never grows.
        /// </summary>
        private static string IncrementString(string input, int step = 1)
        {
            if (!IsValidString(input, CustomNumbering.Charset, out IEnumerable<int> indices) || indices == null)
                throw new Exception("Invalid input: " + input);

            var letterValue = indices.Aggregate(0, (acc, v) => acc = (acc * CustomNumbering.Charset.Length) + v);
            int order = (letterValue) + step;

            char ch;
            string result = string.Empty;

            // A sum of zero skips the loop and leaves an empty string, which the padding turns
            // into all 'A's.
            while (order != 0)
            {
                var remainder = order % CustomNumbering.Charset.Length;
                ch = CustomNumbering.Charset[remainder];
                result = ch + result;
                order = (order - remainder) / CustomNumbering.Charset.Length;
            }

            if (result.Length > input.Length)
                throw new Exception("Unable to increment numbering value. Reached end of numbering.");

            return result.PadLeft(input.Length, CustomNumbering.Charset[0]);
        }

        /// <summary>
        /// Maps each character to its charset index (-1 when absent) and succeeds only if no index
        /// is -1. Null or empty input gives an empty list and returns true.
        /// </summary>
        public static bool IsValidString(string input, string charset, out IEnumerable<int> indices)
        {
            indices = (input?.Select(c => charset.IndexOf(c)).ToList()) ?? new List<int>();

            return indices.All(v => v != -1);
        }
    }
}
