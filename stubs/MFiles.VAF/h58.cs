// Stand-in for members of the M-Files Vault Application Framework (MFiles.VAF) that 058_FenlenoVAFHelpers
// calls: ObjVerEx.LoadFullHistory/GetLookupsFromProperty, the ObjVerChanges comparison of two versions,
// extensions ObjID.ObjIDString, Lookup.ToObjVerEx, List<ObjVerEx>.EnsureAllLoaded,
// SearchConditions.NameOrTitle, and the placeholder DateContext.
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class ObjVerEx
    {
        /// <summary>All versions of the object, oldest first.</summary>
        public List<ObjVerEx> LoadFullHistory() => History.ToList();

        /// <summary>The lookups of a (multi-)lookup property; empty when the object has no such value.</summary>
        public Lookups GetLookupsFromProperty(int propertyDef) => GetLookups(propertyDef);
    }

    /// <summary>The property values that differ between a newer and an older version (older may be null: creation).</summary>
    public class ObjVerChanges
    {
        public ObjVerChanges(ObjVerEx newVersion, ObjVerEx oldVersion)
        {
            var newProps = newVersion?.Properties?.Cast<PropertyValue>().ToList() ?? new List<PropertyValue>();
            var oldProps = oldVersion?.Properties?.Cast<PropertyValue>().ToList() ?? new List<PropertyValue>();
            var changed = new List<PropertyValueChange>();
            foreach (var n in newProps)
            {
                var o = oldProps.FirstOrDefault(p => p.PropertyDef == n.PropertyDef);
                if (o == null || o.TypedValue?.GetValueAsUnlocalizedText() != n.TypedValue?.GetValueAsUnlocalizedText())
                    changed.Add(new PropertyValueChange(o, n));
            }
            foreach (var o in oldProps.Where(o => newProps.All(n => n.PropertyDef != o.PropertyDef)))
                changed.Add(new PropertyValueChange(o, null));
            Changed = changed.ToArray();
        }

        public PropertyValueChange[] Changed { get; }
    }

    public static class H58VafExtensions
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

namespace MFiles.VAF.Placeholders
{
    /// <summary>A placeholder expansion context holding date values.</summary>
    public partial class DateContext : TypedValueContext { }
}
