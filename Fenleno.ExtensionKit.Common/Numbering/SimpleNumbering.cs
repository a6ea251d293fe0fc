using System;

namespace Fenleno.ExtensionKit.Common.Numbering
{
    public class SimpleNumbering : INumbering
    {
        private int _number; // between 0 & INT_MAX
        public string Format { get; }
        public int Number
        {
            get { return _number; }
            // Negative values are clamped to zero, so decrementing past zero leaves 0 rather than
            // throwing; e.g. 3 decremented by 5 gives 0.
            private set { _number = value < 0 ? 0 : value; }
        }
        /// <summary>
        /// With the default empty format this is plain ToString, e.g. 7 gives "7"; a format such as
        /// "000" gives "007".
        /// </summary>
        public object Value => Number.ToString(Format);
        public SimpleNumbering()
        {
            Number = 1;
            Format = "";
        }
        public SimpleNumbering(int number, string format)
        {
            Number = number;
            Format = format;
        }
        /// <summary>
        /// Increment the number by the provided step, where step is convertible to int.
        /// </summary>
        /// <param name="args">Where 1st argument is int step.</param>
        public void Increment(params string[] args)
        {
            // A null args array falls back to an empty string, which fails to parse and throws; an
            // empty array throws IndexOutOfRangeException instead.
            string stepStr = args?[0] ?? string.Empty;
            // Any int parses, including negatives, so a step of "-2" actually decrements despite
            // the message asking for a positive number.
            if (int.TryParse(stepStr, out int step))
            {
                // Addition is unchecked by default, so a large step can wrap to a negative and
                // then be clamped to 0.
                Number += step;
                return;
            }

            // ReSharper disable once NotResolvedInText
            throw new ArgumentException("Invalid string. Increment step should be a positive integer number."
                , "step");
        }
        /// <summary>
        /// Decrement the number by the provided step, where step is convertible to int.
        /// </summary>
        /// <param name="args">Where 1st argument is int step.</param>
        public void Decrement(params string[] args)
        {
            string stepStr = args?[0] ?? string.Empty;
            if (int.TryParse(stepStr, out int step))
            {
                Number -= step;
                return;
            }

            // ReSharper disable once NotResolvedInText
            throw new ArgumentException("Invalid string. Decrement step should be a positive integer number."
                , "step");
        }
        public override string ToString()
        {
            return Number.ToString(Format);
        }
        /// <summary>
        /// Returns false without throwing when the text is not an int; a negative input succeeds
        /// but is stored as 0.
        /// </summary>
        public static bool TryParse(string versionString, string format, out SimpleNumbering version)
        {
            version = null;
            if (int.TryParse(versionString, out int major))
            {
                // begin parsing
                version = new SimpleNumbering(major, format);
                return true;
            }
            // failed to parse
            return false;
        }
    }
}
