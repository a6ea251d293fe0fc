// Stand-in for the VAF's ObjVerChanges: the property values that differ between two versions (Fenleno.VAF.Helpers).
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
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
}
