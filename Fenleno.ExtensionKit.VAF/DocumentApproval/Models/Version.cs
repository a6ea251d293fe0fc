/*
 * Represents a version number whose major part is always set and whose minor and patch parts may
 * be absent. TryParse builds an instance from dotted text, Increment changes it in place, and
 * ToString writes it back as dotted text. Equality and hashing read the same three fields, so
 * equal instances hash alike.
 */
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    public class Version : IEquatable<Version>
    {
        #region Private fields

        private int m_Major;
        /// <summary>
        /// A null minor or patch means that part is absent: "3" parses to major 3 with both left
        /// null.
        /// </summary>
        private int? m_Minor;
        private int? m_Patch;

        #endregion Private fields

        #region Properties

        public int Major
        {
            get => m_Major;
            set => m_Major = value;
        }
        public int? Minor
        {
            get => m_Minor;
            set => m_Minor = value;
        }
        public int? Patch
        {
            get => m_Patch;
            set => m_Patch = value;
        }

        #endregion Properties

        #region Constructors

        public Version(int major)
        {
            Major = major;
        }

        public Version(int major, int? minor = null, int? patch = null) : this(major)
        {
            Minor = minor;
            Patch = patch;
        }
        #endregion Constructors

        #region Methods

        public static bool TryParse(string versionString, out Version version)
        {
            version = null;
            if (string.IsNullOrWhiteSpace(versionString))
            {
                return false;
            }
            try
            {
                versionString = versionString.TrimEnd('.');
                var versionParts = versionString.Split('.');
                // A non-numeric or empty part makes int.Parse throw, and the catch turns that into
                // false; "1.x" fails after version was already set to major 1, so out may be
                // non-null on failure.
                version = new Version(int.Parse(versionParts[0]));
                if (versionParts.Length > 1)
                {
                    version.Minor = int.Parse(versionParts[1]);
                }
                if (versionParts.Length > 2)
                {
                    version.Patch = int.Parse(versionParts[2]);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void Increment(VersionPart versionPart)
        {
            switch (versionPart)
            {
                case VersionPart.Major:
                    // Only the major changes; minor and patch are kept, so 1.4.2 becomes 2.4.2.
                    Major++;
                    break;
                case VersionPart.Minor:
                    // Lifted int? arithmetic keeps null as null, so incrementing an absent part
                    // leaves it absent.
                    Minor = Minor + 1;
                    break;
                case VersionPart.Patch:
                    Patch = Patch + 1;
                    break;
                // Picks the least significant present part: 1.4 becomes 1.5 and 1.4.2 becomes
                // 1.4.3.
                case VersionPart.SmallestExisting:
                    VersionPart part;
                    if (Patch != null)
                    {
                        part = VersionPart.Patch;
                    }
                    else
                    {
                        part = Minor != null
                            ? VersionPart.Minor
                            : VersionPart.Major;
                    }
                    Increment(part);
                    break;
                default:
                    break;
            }
        }
        public override string ToString()
        {
            // Null parts join as empty text, so major 1 alone gives "1.." trimmed to "1"; a null
            // minor with patch 3 gives "1..3", since only trailing dots are trimmed.
            return string.Join(".", new object[] { Major, Minor, Patch }).TrimEnd('.');
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Version);
        }

        public bool Equals(Version other)
        {
            return other != null &&
                   Major == other.Major &&
                   EqualityComparer<int?>.Default.Equals(Minor, other.Minor) &&
                   EqualityComparer<int?>.Default.Equals(Patch, other.Patch);
        }

        public override int GetHashCode()
        {
            var hashCode = -639545495;
            hashCode = hashCode * -1521134295 + Major.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Minor);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Patch);
            return hashCode;
        }

        public static bool operator ==(Version version1, Version version2)
        {
            // The default comparer returns true for two nulls and false for one null, and does not
            // call this operator again.
            return EqualityComparer<Version>.Default.Equals(version1, version2);
        }

        public static bool operator !=(Version version1, Version version2)
        {
            return !(version1 == version2);
        }

        #endregion Methods
    }
}
