// Stand-in for VAF extensions that Fenleno.VAF.Helpers calls: ObjID.ObjIDString, Lookup.ToObjVerEx, List<ObjVerEx>.EnsureAllLoaded, SearchConditions.NameOrTitle.
using System.Collections.Generic;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public static class VafCommonExtensions
    {
        public static string ObjIDString(this ObjID objID) => MFUtils.ObjIDString(objID);

        /// <summary>The object or version the lookup points at.</summary>
        public static ObjVerEx ToObjVerEx(this Lookup lookup, Vault vault) => lookup == null ? null : new ObjVerEx(vault, lookup);

        /// <summary>Loads the metadata and properties of every object in the list.</summary>
        public static void EnsureAllLoaded(this List<ObjVerEx> objects)
        {
            foreach (var o in objects ?? new List<ObjVerEx>())
                _ = o?.Properties;
        }

        /// <summary>Adds the condition "name or title equals text".</summary>
        public static void NameOrTitle(this SearchConditions conditions, string title)
        {
            var condition = new SearchCondition();
            condition.Expression.SetPropertyValueExpression((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle);
            condition.ConditionType = MFConditionType.MFConditionTypeEqual;
            condition.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            conditions.Add(-1, condition);
        }
    }
}
