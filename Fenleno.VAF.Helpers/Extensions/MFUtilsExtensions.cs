using MFiles.VAF.Common;
using MFilesAPI;
using System;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Builds ID strings for log messages; null input gives null instead of throwing.
    /// </summary>
    public static class MFUtilsExtensions
    {
        /// <summary>
        /// Returns the string representation of the <see cref="ObjVerEx"/>.
        /// If <see cref="ObjVerEx"/> is null or if ObjVer is null, <see langword="null"/> is returned.
        /// </summary>
        public static String TryGetObjIDString(this ObjVerEx obj)
        {
            // Returns null for a null object or ObjID instead of throwing.
            return obj?.ObjID == null ? null : MFUtils.ObjIDString(obj.ObjID);
        }

        /// <summary>
        /// Returns the string representation of the <see cref="ObjVer"/>.
        /// If <see cref="ObjVer"/> is null or if ObjVer is null, <see langword="null"/> is returned.
        /// </summary>
        public static String TryGetObjIDString(this ObjVer obj)
        {
            return obj?.ObjID == null ? null : MFUtils.ObjIDString(obj.ObjID);
        }

        /// <summary>
        /// Returns the string representation of the <see cref="ObjID"/>.
        /// If <see cref="ObjID"/> is null is returned.
        /// </summary>
        public static String TryGetObjIDString(this ObjID obj)
        {
            return obj == null ? null : MFUtils.ObjIDString(obj);
        }

        /// <summary>
        /// Returns the string representation of the <see cref="ObjID"/>.
        /// </summary>
        public static String TryGetObjIDString(int objTypeID, int objID)
        {
            // Builds the string without the library call, e.g. type 0 and ID 42 give "(0-42)".
            return $"({objTypeID}-{objID})";
        }

        /// <summary>
        /// Returns the string representation of the <see cref="ObjVerEx"/>.
        /// If <see cref="ObjVerEx"/> is null or if ObjVer is null, <see langword="null"/> is returned.
        /// </summary>
        public static String TryGetObjVerString(this ObjVerEx obj)
        {
            // Returns null when the object or its ObjVer is missing.
            return obj?.ObjVer == null ? null : MFUtils.ObjVerString(obj.ObjVer);
        }
        
        /// <summary>
        /// Returns the string representation of the <see cref="ObjVer"/>.
        /// If <see cref="ObjVer"/> is null is returned.
        /// </summary>
        public static String TryGetObjVerString(this ObjVer obj)
        {
            return obj == null ? null : MFUtils.ObjVerString(obj);
        }

        /// <summary>
        /// Returns the string representation of the <see cref="ObjVer"/>.
        /// </summary>
        public static String TryGetObjVerString(int objTypeID, int objID, int objVersion)
        {
            // For example type 0, ID 42, version 3 gives "(0-42-3)".
            return $"({objTypeID}-{objID}-{objVersion})";
        }
    }
}
