/*
 * Holds a three-part major.minor.patch number whose parts never go negative, and steps it by a
 * delta given as a version string. Increment and Decrement parse args[0] as the delta and apply it
 * so that a nonzero major delta resets minor and patch to zero and a nonzero minor delta resets
 * patch. Parsing splits on dots and keeps only the segments that read as integers, so validity
 * depends on the count of numeric parts. NumberFormat only affects how Value renders each part.
 */
using System;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Numbering
{
    public class SemanticNumbering : INumbering
    {
        private int major;

        public int Major
        {
            get { return major; }
            // Each setter clamps negatives to zero, which also floors Decrement results: patch 4
            // minus 5 becomes 0.
            private set { major = value < 0 ? 0 : value; }
        }

        private int minor;

        public int Minor
        {
            get { return minor; }
            private set { minor = value < 0 ? 0 : value; }
        }

        private int patch;

        public int Patch
        {
            get { return patch; }
            private set { patch = value < 0 ? 0 : value; }
        }

        public object Value
        {
            get
            {
                // Each part is formatted separately, so with format "00", 1.2.3 renders as
                // "01.02.03".
                return $"{this.Major.ToString(this.NumberFormat)}.{this.Minor.ToString(this.NumberFormat)}.{this.Patch.ToString(this.NumberFormat)}";
            }
        }

        private string numberFormat;

        public string NumberFormat
        {
            get
            {
                return numberFormat;
            }
            set
            {
                numberFormat = value;
            }
        }

        public override string ToString()
        {
            return this.Value?.ToString();
        }

        /// <summary>
        /// Parse throws ArgumentException when the string does not hold exactly three numeric
        /// parts, so invalid input makes this constructor throw.
        /// </summary>
        public SemanticNumbering(string verStr, string numberFormat)
        {
            var parsed = Parse(verStr, numberFormat);

            if (parsed != null)
            {
                this.Major = parsed.Major;
                this.Minor = parsed.Minor;
                this.Patch = parsed.Patch;
                this.NumberFormat = numberFormat;
            }
        }

        public SemanticNumbering(int major, int minor, int patch, string numberFormat)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
            this.NumberFormat = numberFormat;
        }

        /// <summary>
        /// args[0] is a delta such as "0.1.0". With 2.3.4 that gives 2.4.0, because a minor bump
        /// zeroes the patch, while "1.0.0" gives 3.0.0. An invalid delta throws from Parse.
        /// </summary>
        public void Increment(params string[] args)
        {
            SemanticNumbering newVer = null;

            do
            {
                newVer = Parse(args[0], this.NumberFormat);

                if (newVer == null)
                    break;

                this.Major += newVer.Major;
                this.Minor = newVer.Major > 0 ? 0 : this.Minor + newVer.Minor;
                this.Patch = newVer.Major > 0 || newVer.Minor > 0 ? 0 : this.Patch + newVer.Patch;
            }
            while (false);
        }

        public void Decrement(params string[] args)
        {
            SemanticNumbering newVer = null;

            do
            {
                newVer = Parse(args[0], this.NumberFormat);

                if (newVer == null)
                    break;

                // Uses the same reset rules with subtraction: 2.3.4 minus "0.0.5" gives a patch of
                // -1, which is clamped to 0, so the result is 2.3.0.
                this.Major -= newVer.Major;
                this.Minor = newVer.Major > 0 ? 0 : this.Minor - newVer.Minor;
                this.Patch = newVer.Major > 0 || newVer.Minor > 0 ? 0 : this.Patch - newVer.Patch;
            }
            while (false);
        }

        /// <summary>
        /// Returns false with a null result when the string is null or does not give exactly three
        /// numeric parts, where Parse would throw.
        /// </summary>
        public static bool TryParse(
           string versionString,
           string numberFormat,
           out SemanticNumbering version)
        {
            SemanticNumbering result = null;

            do
            {
                var versionParts = DeconstructVersionString(versionString);

                if (versionParts == null)
                    break;

                if (versionParts.Length != 3)
                    break;

                result = new SemanticNumbering(versionParts[0], versionParts[1], versionParts[2], numberFormat);

                break;
            }
            while (false);

            version = result;
            return result != null;
        }

        public static SemanticNumbering Parse(
           string versionString,
           string numberFormat)
        {
            var versionParts = DeconstructVersionString(versionString);

            if (versionParts == null || versionParts.Length != 3)
                throw new ArgumentException("Invalid string. Semantic version string should be in format #.#.#", "versionString");

            return new SemanticNumbering(
               versionParts[0],
               versionParts[1],
               versionParts[2], numberFormat);
        }

        private static int[] DeconstructVersionString(string versionString)
        {
            if (versionString == null)
                return null;

            // Outer dots are trimmed and non-numeric segments dropped, so ".1.2.3." and "1.x.2.3"
            // both yield [1, 2, 3], while "v1.2.3" yields [2, 3] and fails the count check.
            return versionString.Trim('.').Split('.').Where(i => int.TryParse(i, out int s)).Select(i => int.Parse(i)).ToArray();
        }
    }
}
