/*
 * Holds a major.minor pair, with each part kept at zero or above and formatted with a .NET numeric
 * format. Strings are split on dots into integers, and exactly two are required: Parse throws on
 * anything else, while TryParse reports false. Increment and Decrement parse their step the same
 * way and apply it to the current pair.
 */
using System;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Numbering
{
    public class TwoPartNumbering : INumbering
    {
        private int _major
            , _minor; // between 0 & INT_MAX

        /// <summary>
        /// Standard .NET numeric format string applies.
        /// </summary>
        public string NumberFormat { get; set; }

        /// <summary>
        /// With format "00", major 2 and minor 5 give "02.05".
        /// </summary>
        public object Value => Major.ToString(NumberFormat) + '.' + Minor.ToString(NumberFormat);

        public override string ToString()
        {
            var obj = this.Value;
            return obj?.ToString();
        }

        public int Major
        {
            get { return _major; }
            // Negative input, including a parsed "-1" part, is stored as 0.
            private set { _major = value < 0 ? 0 : value; }
        }

        public int Minor
        {
            get { return _minor; }
            private set { _minor = value < 0 ? 0 : value; }
        }

        public TwoPartNumbering(string verStr, string numberFormat)
        {
            // Parse throws ArgumentException for a string without exactly two numeric parts, so
            // such input fails construction.
            var parsed = TwoPartNumbering.Parse(verStr, numberFormat);
            if (parsed is null)
                return;
            Major = parsed.Major;
            Minor = parsed.Minor;
            NumberFormat = numberFormat;
        }

        public TwoPartNumbering(int major, int minor, string numberFormat)
        {
            Major = major;
            Minor = minor;
            NumberFormat = numberFormat;
        }

        public void Increment(params string[] args)
        {
            TwoPartNumbering step = Parse(args[0], NumberFormat);
            TwoPartNumbering version = step;
            if (version is null)
                return;
            Major += version.Major;
            // A step with a nonzero major resets the minor and ignores the step's own minor: 2.5
            // plus "1.4" gives 3.0, while 2.5 plus "0.3" gives 2.8.
            Minor = version.Major > 0 ? 0 : Minor + version.Minor;
        }

        public void Decrement(params string[] args)
        {
            TwoPartNumbering step = Parse(args[0], NumberFormat);
            TwoPartNumbering version = step;
            if (version is null)
                return;
            Major -= version.Major;
            // Minor stops at 0 through its setter: 2.1 minus "0.3" gives 2.0.
            Minor = version.Major > 0 ? 0 : Minor - version.Minor;
        }

        public static bool TryParse(string versionString, string numberFormat, out TwoPartNumbering version)
        {
            version = null;
            int[] argv = DeconstructVersionString(versionString);
            if (argv is null)
                return false;

            if (argv.Length != 2)
                return false;

            version = new TwoPartNumbering(argv[0], argv[1], numberFormat);
            return true;
        }

        public static TwoPartNumbering Parse(string versionString, string numberFormat)
        {
            int[] argv = DeconstructVersionString(versionString);
            if (argv is null || argv.Length != 2)
                throw new ArgumentException("Invalid string. TwoPart version string should be in format #.#"
                    , nameof(versionString));

            return new TwoPartNumbering(argv[0], argv[1], numberFormat);
        }

        private static int[] DeconstructVersionString(string versionString)
        {
            if (versionString is null)
                return null;
            // Outer dots are trimmed and segments that are not integers are dropped, so "1.x.2"
            // yields [1, 2] and ".3." yields [3].
            var parts = versionString.Trim('.').Split('.');
            var num = parts.Where(i => int.TryParse(i, out int _)).Select(i => int.Parse(i));
            return num.ToArray();
        }
    }
}
