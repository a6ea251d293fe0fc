using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    /// <summary>
    /// Base class for numbering value config classes
    /// </summary>
    [DataContract]
    public abstract class NumberingValue
    {
        private IEnumerable<Grouping> groupBy; 

        /// <summary>
        /// Numeric increment used when calculating next value.
        /// </summary>
        public abstract int ValueIncrement { get; set; }

        /// <summary>
        /// Abstract method to be implemented by derived classes.
        /// On configuration level, main functionality remains for all values,
        /// type of value stored depends on Value Types declarations.
        /// </summary>
        /// <param name="curr"></param>
        /// <param name="prop"></param>
        /// <returns>Calculated version value for specific implementation</returns>
        protected abstract INumbering CalculateNextVersion(INumbering curr, MFIdentifier prop);

        /// <summary>
        /// Group by properties for value calculations. Final value calculation is done per group according to specified type.
        /// </summary>
        [DataMember(Order = 9, Name = "GroupBy")]
        [JsonConfEditor(IsRequired = false, ChildName = "Grouping", Label = "Grouping", HelpText = "Group by conditions for numbering.")]
        public virtual IEnumerable<Grouping> GroupBy
        {
            get => groupBy;
            set => groupBy = value;
        }
        
        /// <summary>
        /// Method for calculation next value for numbering.
        /// Overrides are implemented in each inherited class for numbering value.
        /// </summary>
        /// <param name="curr"></param>
        /// <param name="prop"></param>
        /// <returns>calculated result value according to defined value type</returns>
        public virtual  INumbering CalculateVersionNumber(INumbering curr, MFIdentifier prop)
        {
            return CalculateNextVersion(curr, prop);
        }

        /// <summary>
        /// GroupingSearchConditions.
        /// </summary>
        /// <param name="obj">Object on which check is going to be done</param>
        /// <param name="prop">Property for which value is calculated</param>
        /// <returns>
        /// Null if Property not available.
        /// Otherwise search conditions are made of NotMissing property and actual groupings, if set,
        /// to be used with NumberingMax functions.
        /// </returns>
        public MFSearchBuilder GroupingSearchConditions(ObjVerEx obj, MFIdentifier prop)
        {
            // A null is returned rather than an exception, so callers must treat null as meaning
            // no search can be made for this object or property.
            if (obj == null || prop == null || !prop.IsIDAvailable)
                return null;
            var search = new MFSearchBuilder(obj.Vault);

            // Only objects that already hold a value in the target property are searched, so the
            // latest number in a group is looked up among numbered objects alone.
            search.PropertyNotMissing(prop);

            // Property groupings are added first, sorted by property, so the same configuration
            // always yields conditions in the same order whatever order the admin listed them in.
            // A null GroupBy falls back to an empty array, so no grouping conditions are added.
            foreach (var group in (GroupBy?.Where(g => g?.GroupingType == Fenleno.ExtensionKit.Common.Config.Common.Numbering.GroupingType.Property && g.Property != null).OrderBy(p => p.Property) ?? Enumerable.Empty<Grouping>()).ToArray())
            {
                // Entries with no grouping type or an empty target are filtered out before this
                // loop, so each entry here holds the member its type needs.
                group?.AddGroupingCondition(search, obj);
            }

            // Property conditions are sorted by property and then by operator, so two conditions
            // on the same property still keep a stable order.
            foreach (var group in (GroupBy?.Where(g => g?.GroupingType == Fenleno.ExtensionKit.Common.Config.Common.Numbering.GroupingType.PropertyCondition && g.PropertyCondition != null).OrderBy(g => g.PropertyCondition.Property).ThenBy(g=>g.PropertyCondition.Operator) ?? Enumerable.Empty<Grouping>()).ToArray())
            {
                group?.AddGroupingCondition(search, obj);
            }

            // Status field groupings come after all property-based groupings and are sorted by
            // field.
            foreach (var group in (GroupBy?.Where(g => g?.GroupingType == Fenleno.ExtensionKit.Common.Config.Common.Numbering.GroupingType.StatusField && g.StatusField != null).OrderBy(g=>g.StatusField.Field) ?? Enumerable.Empty<Grouping>()).ToArray())
            {
                group?.AddGroupingCondition(search, obj);
            }

            // Status field conditions come last and are sorted by field and then by operator, like
            // property conditions.
            foreach (var group in (GroupBy?.Where(g => g?.GroupingType == Fenleno.ExtensionKit.Common.Config.Common.Numbering.GroupingType.StatusFieldCondition && g.StatusFieldCondition != null).OrderBy(g => g.StatusFieldCondition.Field).ThenBy(g=>g.StatusFieldCondition.Operator) ?? Enumerable.Empty<Grouping>()).ToArray())
            {
                group?.AddGroupingCondition(search, obj);
            }

            return search;
        }
    }
}
