/*
 * Holds a two-part Major.Minor number that can be parsed from a dotted string, stepped up or down
 * by another dotted string, and rendered with one numeric format for both parts. All writes to
 * Major and Minor go through the private setters, which store negatives as 0. Parse and TryParse
 * share DeconstructVersionString and differ only in throwing versus returning false. The string
 * constructor and both step methods call Parse, so malformed text makes them throw.
 */
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    /// <summary>
    /// Two-part "Major.Minor" number with both parts clamped at zero.
    /// </summary>
    public class TwoPartNumbering : INumbering
    {
        /// <summary>
        /// Major and Minor change only through the constructors, Increment and Decrement, and every
        /// assignment is clamped, so a constructor given -4 stores 0.
        /// </summary>
        public int Major
        {
            get
            {
                return _major;
            }
            private set
            {
                _major = value < 0 ? 0 : value;
            }
        }

        public int Minor
        {
            get
            {
                return _minor;
            }
            private set
            {
                _minor = value < 0 ? 0 : value;
            }
        }

        /// <summary>
        /// A null format falls back to default integer formatting, so 3.7 is rendered as "3.7".
        /// </summary>
        public string NumberFormat
        {
            get
            {
                return _numberFormat;
            }
            set
            {
                _numberFormat = value;
            }
        }
        
        public object Value
        {
            get
            {
                // Both parts use NumberFormat, so "00" formats 3.7 as "03.07".
                return Major.ToString(this.NumberFormat) + "." + Minor.ToString(this.NumberFormat);
            }
        }
        
        public override string ToString()
        {
            var v = Value;

            return v == null ? null : v.ToString();
        }

        /// <summary>
        /// Parse throws ArgumentException for null or malformed text, so this constructor throws
        /// instead of producing an instance.
        /// </summary>
        public TwoPartNumbering(string verStr, string numberFormat)
        {
            var p = Parse(verStr, numberFormat);

            if (p == null)
            {
                return;
            }
                
            this.Major = p.Major;
            this.Minor = p.Minor;
            this.NumberFormat = numberFormat;
        }
        
        public TwoPartNumbering(int major, int minor, string numberFormat)
        {
            this.Major = major;
            this.Minor = minor;
            this.NumberFormat = numberFormat;
        }

        /// <summary>
        /// Only args[0] is read, and it must yield exactly two numbers; an empty args array fails
        /// on the index.
        /// </summary>
        public void Increment(params string[] args)
        {
            var p = Parse(args[0], NumberFormat);

            if (p == null)
            {
                return;
            }

            Major += p.Major;
            // A major step clears Minor: 1.5 plus "1.0" gives 2.0, while plus "0.2" gives 1.7.
            Minor = p.Major > 0 ? 0 : Minor + p.Minor;
        }
        
        public void Decrement(params string[] args)
        {
            var p = Parse(args[0], NumberFormat);

            if (p == null)
            {
                return;
            }

            // Subtracting past zero clamps Major at 0: 1.6 minus "3.0" gives 0.0, because the
            // major step also clears Minor.
            Major -= p.Major;
            // 3.4 minus "1.0" gives 2.0; a minor step below zero leaves Minor at 0.
            Minor = p.Major > 0 ? 0 : Minor - p.Minor;
        }
        
        public static bool TryParse(string versionString, string numberFormat, out TwoPartNumbering version)
        {
            TwoPartNumbering parsed = null;
            
            var parts = DeconstructVersionString(versionString);

            // Exactly two numeric segments are required; "1.2.3" is rejected.
            if (parts != null && parts.Length == 2)
            {
                parsed = new TwoPartNumbering(parts[0], parts[1], numberFormat);
            }

            version = parsed;

            return parsed != null;
        }

        /// <summary>
        /// A null string or any count other than two throws an ArgumentException naming
        /// versionString, while "4.2" yields Major 4 and Minor 2.
        /// </summary>
        public static TwoPartNumbering Parse(string versionString, string numberFormat)
        {
            var r = DeconstructVersionString(versionString);

            if (r == null || r.Length != 2)
            {
                throw new System.ArgumentException("Invalid string. TwoPart version string should be in format #.#", "versionString");
            }

            return new TwoPartNumbering(r[0], r[1], numberFormat);
        }
        
        private static int[] DeconstructVersionString(string versionString)
        {
            if (versionString == null)
            {
                return null;
            }

            // Non-numeric segments are dropped before counting, so "1.a.2" counts as two parts.
            return versionString.Trim('.').Split('.').Where(i => int.TryParse(i, out _)).Select(i => int.Parse(i)).ToArray();
        }

        private int _major;
        private int _minor;
        private string _numberFormat;
    }
}
