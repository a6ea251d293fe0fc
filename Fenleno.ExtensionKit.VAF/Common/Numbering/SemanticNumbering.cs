/*
 * Represents a major.minor.patch number that is parsed from dotted text, stepped up or down by
 * another dotted value, and rendered back using a numeric format string for each part. The private
 * setters clamp every part at zero, so a decrement never produces a negative part. Increment and
 * Decrement read args[0] as a delta, and a nonzero higher part in that delta resets the lower
 * parts to zero.
 */
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    public class SemanticNumbering : INumbering
    {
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
        
        public int Patch
        {
            get
            {
                return _patch;
            }
            private set
            {
                _patch = value < 0 ? 0 : value;
            }
        }
        
        public object Value
        {
            get
            {
                // Each part is formatted on its own, e.g. parts 1, 2, 3 with format "00" give
                // "01.02.03"; a null format gives "1.2.3".
                return Major.ToString(this.NumberFormat) + "." + Minor.ToString(this.NumberFormat) + "." + Patch.ToString(this.NumberFormat);
            }
        }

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
        
        public override string ToString()
        {
            var v = Value;

            return v == null ? null : v.ToString();
        }

        /// <summary>
        /// Parse throws ArgumentException when the text does not give exactly three numbers, and
        /// NumberFormat is only assigned after a successful parse.
        /// </summary>
        public SemanticNumbering(string verStr, string numberFormat)
        {
            var p = Parse(verStr, numberFormat);

            if (p == null)
            {
                return;
            }
                
            this.Major = p.Major;
            this.Minor = p.Minor;
            this.Patch = p.Patch;
            this.NumberFormat = numberFormat;
        }
        
        public SemanticNumbering(int major, int minor, int patch, string numberFormat)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
            this.NumberFormat = numberFormat;
        }
        
        /// <summary>
        /// Only the first argument is read. Example: 1.4.7 with "0.1.0" gives Major 1, Minor 5,
        /// Patch reset to 0, i.e. 1.5.0; with "1.0.0" it gives 2.0.0.
        /// </summary>
        public void Increment(params string[] args)
        {
            var p = Parse(args[0], this.NumberFormat);

            if (p == null)
            {
                return;
            }
                
            this.Major = this.Major + p.Major;
            this.Minor = p.Major > 0 ? 0 : this.Minor + p.Minor;
            this.Patch = p.Major > 0 || p.Minor > 0 ? 0 : this.Patch + p.Patch;
        }
        
        /// <summary>
        /// Example: 2.3.4 with "0.0.5" gives Patch -1, clamped to 0, so 2.3.0; with "1.0.0" it
        /// gives 1.0.0 because Minor and Patch are reset.
        /// </summary>
        public void Decrement(params string[] args)
        {
            var p = Parse(args[0], this.NumberFormat);

            if (p == null)
            {
                return;
            }
                
            Major = this.Major - p.Major;
            Minor = p.Major > 0 ? 0 : this.Minor - p.Minor;
            Patch = p.Major > 0 || p.Minor > 0 ? 0 : this.Patch - p.Patch;
        }
        
        /// <summary>
        /// Unlike Parse, this reports bad text by returning false with version null instead of
        /// throwing.
        /// </summary>
        public static bool TryParse(string versionString, string numberFormat, out SemanticNumbering version)
        {
            SemanticNumbering parsed = null;
            
            var parts = DeconstructVersionString(versionString);

            if (parts != null && parts.Length == 3)
            {
                parsed = new SemanticNumbering(parts[0], parts[1], parts[2], numberFormat);
            }

            version = parsed;

            return parsed != null;
        }

        public static SemanticNumbering Parse(string versionString, string numberFormat)
        {
            var r = DeconstructVersionString(versionString);

            if (r == null || r.Length != 3)
            {
                throw new System.ArgumentException("Invalid string. Semantic version string should be in format #.#.#", "versionString");
            }

            return new SemanticNumbering(r[0], r[1], r[2], numberFormat);
        }
        
        private static int[] DeconstructVersionString(string versionString)
        {
            if (versionString == null)
            {
                return null;
            }

            // Strips outer dots, splits on dots and silently drops pieces that are not integers.
            // For example "1.x.2.3" becomes [1,2,3] and is accepted as 1.2.3, while ".1.2."
            // becomes [1,2] and is rejected by the callers' length check.
            return versionString.Trim('.').Split('.').Where(i => int.TryParse(i, out _)).Select(i => int.Parse(i)).ToArray();
        }

        private int _major;
        private int _minor;
        private int _patch;
        private string _numberFormat;
    }
}
