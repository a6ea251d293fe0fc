using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    /// <summary>
    /// Holds a version number as text and steps one regex-matched part of it as an integer, a
    /// Charset letter sequence or a letters-plus-digits code, wrapping between IntegerMinValue and
    /// IntegerMaxValue.
    /// </summary>
    public class CustomNumbering : INumbering
    {
        /// <summary>
        /// Charset used for increments. Default is uppercase English alphabet.
        /// </summary>
        public static string Charset = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private string _valueStr;

        public string ValueStr
        {
            get { return _valueStr; }
            set { _valueStr = value; }
        }

        public object Value
        {
            get { return this.ValueStr; }
        }

        private string _numberFormat;

        public string NumberFormat
        {
            get { return _numberFormat; }
            set { _numberFormat = value; }
        }

        private int _integerMinValue;

        public int IntegerMinValue
        {
            get { return _integerMinValue; }
            set { _integerMinValue = value; }
        }

        private int _integerMaxValue;

        public int IntegerMaxValue
        {
            get { return _integerMaxValue; }
            set { _integerMaxValue = value; }
        }

        public CustomNumbering(string valueStr, string numberFormat, int integerMinValue, int integerMaxValue)
        {
            ValueStr = valueStr;
            IntegerMinValue = integerMinValue;
            NumberFormat = numberFormat;
            IntegerMaxValue = integerMaxValue;
        }

        public override string ToString()
        {
            return this.ValueStr;
        }

        /// <summary>
        /// Increment numbering version
        /// </summary>
        /// <param name="args">Increment by +/- value, regex to match number part</param>
        public void Increment(params string[] args)
        {
            // increment step
            var stepString = args[0];

            // increment part regex
            var incrementPartRegex = args[1];

            // check increment regex is not empty
            if (string.IsNullOrWhiteSpace(incrementPartRegex))
                throw new ArgumentException("Invalid increment part regex.", "incrementPartRegex");

            // check numbering value is valid and an increment operation can be performed
            if (string.IsNullOrWhiteSpace(ValueStr))
                throw new Exception("Value not set.");

            // try to parse increment value
            int step;
            // A negative step is accepted here and simply reverses the direction.
            if (!int.TryParse(stepString, out step))
                throw new ArgumentException("Invalid string. Increment step should be a positive integer number.", "step");

            // create regex definition
            Regex reg = new Regex(incrementPartRegex);

            // check if we have a match
            if (reg.IsMatch(ValueStr))
            {
                // extract matching part
                var match = reg.Match(ValueStr).Value;

                // check if we have a possible numeric part
                int number;
                IEnumerable<int> indices;

                // Tried first, so a part of pure digits always takes the integer path even if the
                // regex was written with letters in mind.
                if (int.TryParse(match, out number))
                {
                    number = number + step;
                    // Wrap is to IntegerMinValue, not by the overflow amount: with max 99, min 1
                    // and step 5, 97 becomes 1, not 3.
                    number = number > this.IntegerMaxValue ? this.IntegerMinValue : number;
                    // NumberFormat keeps padding, e.g. "00" turns 7 into "07"; the count of 1
                    // replaces only the first match, which is the same part read above.
                    this.ValueStr = reg.Replace(this.ValueStr, number.ToString(this.NumberFormat), 1);                    
                }
                // check if we have a charset part
                else if (IsValidString(match, Charset, out indices))
                {
                    // Letter parts do not use the integer limits; they roll over like base-26
                    // digits, so "AZ" plus 1 is "BA".
                    var replacement = IncrementString(match, step);
                    ValueStr = reg.Replace(ValueStr, replacement, 1);
                }
                // alphanumeric part
                else
                {
                    // Letters-plus-digits codes such as "B12"; this may return null, in which case
                    // the whole value is lost and the check at the end throws.
                    var replacement = IncrementStringAndNumbers(match, step);
                    ValueStr = reg.Replace(ValueStr, replacement, 1);
                }
            }
            else
            {
                throw new Exception("Increment part regex not matched.");
            }

            // check if we have a result
            if (string.IsNullOrWhiteSpace(this.ValueStr))
                throw new Exception("Increment part regex did not match valid input.");
        }

        /// <summary>
        /// Decrement numbering version
        /// </summary>
        /// <param name="args">Decrement by +/- value, regex to match number part</param>
        public void Decrement(params string[] args)
        {
            // increment step
            var stepString = args[0];

            // increment part regex
            var incrementPartRegex = args[1];

            // check increment regex is not empty
            if (string.IsNullOrWhiteSpace(incrementPartRegex))
                throw new ArgumentException("Invalid decrement part regex.", "incrementPartRegex");

            // check numbering value is valid and an increment operation can be performed
            if (string.IsNullOrWhiteSpace(ValueStr))
                throw new Exception("Value not set.");

            // try to parse increment value
            int step;
            if (!int.TryParse(stepString, out step))
                throw new ArgumentException("Invalid string. Decrement step should be a positive integer number.", "step");

            // create regex definition
            Regex reg = new Regex(incrementPartRegex);

            // check if we have a match
            if (reg.IsMatch(ValueStr))
            {
                // extract matching part
                var match = reg.Match(ValueStr).Value;

                // check if we have a possible numeric part
                int number;
                IEnumerable<int> indices;

                if (int.TryParse(match, out number))
                {
                    number = number - step;
                    // Mirror of the increment wrap: going below IntegerMinValue jumps straight to
                    // IntegerMaxValue, e.g. min 1, max 99, 2 minus 3 gives 99.
                    number = number < this.IntegerMinValue ? this.IntegerMaxValue : number;
                    this.ValueStr = reg.Replace(this.ValueStr, number.ToString(this.NumberFormat), 1);
                }
                // check if we have a charset part
                else if (IsValidString(match, Charset, out indices))
                {
                    // Decrement reuses the increment helpers with a negated step.
                    var replacement = IncrementString(match, -step);
                    ValueStr = reg.Replace(ValueStr, replacement, 1);
                }
                // alphanumeric part
                else
                {
                    // With a negative step the digit part wraps below IntegerMinValue to
                    // IntegerMaxValue and borrows one step from the letter part.
                    var replacement = IncrementStringAndNumbers(match, -step);
                    ValueStr = reg.Replace(ValueStr, replacement, 1);
                }
            }
            else
            {
                throw new Exception("Decrement part regex not matched.");
            }

            // check if we have a result
            if (string.IsNullOrWhiteSpace(this.ValueStr))
                throw new Exception("Decrement part regex did not match valid input.");
        }


        #region HELPERS

        /// <summary>
        /// Steps the digit part of a code like "A99"; an overflow past IntegerMaxValue carries
        /// one letter step into the letter part, so with max 99 and min 0, "A99" plus 1 is "B00",
        /// and an underflow below IntegerMinValue borrows one letter step back.
        /// </summary>
        private string IncrementStringAndNumbers(string input, int step)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            string charPart;
            int? numPart;
            if (TryGetCharAndNumPart(input, out charPart, out numPart))
            {
                // A failed match gives null parts rather than false, so this is the usual path for
                // input without letters followed by digits.
                if (charPart == null || !numPart.HasValue)
                    return null;

                numPart = numPart + step;
                if (numPart > this.IntegerMaxValue)
                {
                    numPart = this.IntegerMinValue;

                    // increment alphabetical part
                    charPart = IncrementString(charPart, 1);
                }
                else if (numPart < this.IntegerMinValue)
                {
                    numPart = this.IntegerMaxValue;

                    // decrement alphabetical part
                    charPart = IncrementString(charPart, -1);
                }
                // Anything around the first letters-plus-digits run is dropped; only the letters
                // and the re-formatted number are returned.
                return charPart + numPart.Value.ToString(this.NumberFormat);
            }

            return null;
        }

        /// <summary>
        /// Returns true even when there is no match; callers must check the out values for null.
        /// </summary>
        public static bool TryGetCharAndNumPart(string input, out string charPart, out int? numPart)
        {
            try
            {
                // create regex definition
                Regex alphaNumRegex = new Regex(@"([A-Z]+)(\d+)");
                // match part
                var match = alphaNumRegex.Match(input);
                charPart = GetCharPart(match);
                numPart = GetDigitPart(match);
                return true;
            }
            catch (Exception)
            {
                charPart = null;
                numPart = null;
                return false;
            }
        }

        public static string TryGetCharPart(string input)
        {
            try
            {
                // create regex definition
                Regex alphaNumRegex = new Regex(@"([A-Z]+)(\d+)");
                // match part
                var match = alphaNumRegex.Match(input);
                return GetCharPart(match);
            }
            catch (Exception)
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

        public static int? TryGetDigitPart(string input)
        {
            try
            {
                // create regex definition
                Regex alphaNumRegex = new Regex(@"([A-Z]+)(\d+)");
                // match part
                var match = alphaNumRegex.Match(input);
                return GetDigitPart(match);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static int? GetDigitPart(Match match)
        {
            if (match == null || !match.Success || match.Groups.Count < 3)
                return null;

            var digitPart = match.Groups[2].Value;
            if (digitPart == null)
                return null;

            int parsed;
            // Digit runs too long for int fail here and give null instead of throwing.
            if (!int.TryParse(digitPart, out parsed))
                return null;

            return parsed;
        }

        private static string IncrementString(string input, int step = 1)
        {
            IEnumerable<int> indices;
            if(!IsValidString(input, Charset, out indices) || indices == null)
                throw new Exception("Invalid input: " + input);

            // calculate next index
            var currentNumber = indices.Aggregate(0, (acc, v) => acc = acc * Charset.Length + v) + step;

            // convert back to chars
            var s = string.Empty;
            char rem = '\0';
            // Since A stands for zero, leading A's are lost in this loop and restored by PadLeft;
            // a result of 0 yields an empty string padded to all A's.
            while (currentNumber != 0)
            {
                var nextRem = currentNumber % Charset.Length;

                rem = Charset[nextRem];
                s = s.Insert(0, rem.ToString());

                // calc next part
                currentNumber = (currentNumber - nextRem) / Charset.Length;       
            }

            // make sure we didn't touch the last digit
            if (s.Length > input.Length)
                throw new Exception("Unable to increment numbering value. Reached end of numbering.");

            // Keeps the width fixed: "AZ" plus 1 gives "BA", and "AB" minus 1 gives "A" padded
            // back to "AA".
            return s.PadLeft(input.Length, Charset[0]);
        }

        public static bool IsValidString(string input, string charset, out IEnumerable<int> indices)
        {
            // Null input gives an empty list, which counts as valid since All over no items is
            // true.
            indices = (input?.Select(c => charset.IndexOf(c)).ToList()) ?? new List<int>();

            // check for invalid chars
            return indices.All(v => v != -1);
        }
        #endregion HELPERS              
    }
}
