// Stand-in for MFiles.VAF.Common.MFUtils: object id/version strings ("type-id", "type-id-version"),
// GUID check and the loadable types of an assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public static partial class MFUtils
    {
        private static readonly Regex ObjIDRx = new Regex(@"^\(?\s*(-?\d+)\s*-\s*(-?\d+)\s*\)?$", RegexOptions.Compiled);
        private static readonly Regex ObjVerRx = new Regex(@"^\(?\s*(-?\d+)\s*-\s*(-?\d+)\s*-\s*(-?\d+)\s*\)?$", RegexOptions.Compiled);

        public static string ObjIDString(ObjID objID) => objID == null ? null : objID.Type.ToString(CultureInfo.InvariantCulture) + "-" + objID.ID.ToString(CultureInfo.InvariantCulture);
        public static string ObjIDString(ObjVerEx obj) => obj == null ? null : ObjIDString(obj.ObjID);
        public static string ObjVerString(ObjVer objVer) => objVer == null ? null : objVer.Type.ToString(CultureInfo.InvariantCulture) + "-" + objVer.ID.ToString(CultureInfo.InvariantCulture) + "-" + objVer.Version.ToString(CultureInfo.InvariantCulture);
        public static string ObjVerString(ObjVerEx obj) => obj == null ? null : ObjVerString(obj.ObjVer);

        public static bool IsObjIDString(string s) => s != null && ObjIDRx.IsMatch(s.Trim());
        public static bool IsObjVerString(string s) => s != null && ObjVerRx.IsMatch(s.Trim());

        public static ObjID ParseObjIDString(string s)
        {
            var m = ObjIDRx.Match(s?.Trim() ?? "");
            if (!m.Success) { var v = ObjVerRx.Match(s?.Trim() ?? ""); if (!v.Success) throw new FormatException("Not an object id string: " + s); m = v; }
            return new ObjID { Type = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), ID = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
        }
        public static ObjVer ParseObjVerString(string s)
        {
            var m = ObjVerRx.Match(s?.Trim() ?? "");
            if (!m.Success) throw new FormatException("Not an object version string: " + s);
            return new ObjVer { Type = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), ID = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), Version = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) };
        }
        public static bool IsValidGuid(string s) => Guid.TryParse(s?.Trim(), out _);

        public static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            if (assembly == null) return Enumerable.Empty<Type>();
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
