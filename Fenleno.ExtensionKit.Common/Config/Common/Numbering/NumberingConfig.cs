/*
 * Abstract base for auto-numbering settings that holds the integer format, whether deleted objects
 * count, and the grouping rules, and leaves reading the current maximum to derived classes through
 * GetMaxFromVault. GroupingSearchConditions builds a vault search for the given object that
 * matches objects having the numbered property and adds one condition per usable grouping, taken
 * from the current object. Groupings are applied by kind in a fixed order (property, property
 * condition, status field, status field condition), and each kind is sorted, so the same
 * configuration always yields the same condition sequence.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Common.Numbering
{
    [DataContract()]
    public abstract class NumberingConfig
    {
        [DataMember(Order = 999, Name = "NumberFormat"), JsonConfEditor(Label = "Integer format", HelpText = "Optional format specifier for integer part of version. Two common format specifiers are # and 0. # is a digit placeholder that will remove all leading zeroes from number, and 0 is digit placeholder that will ensure all leading zeroes are present. \nTake note that # will remove all leading zeroes from integer value, even if the value of integer is 0. It is recommended to combine it with 0 placeholder. For example, number 123 formatted with ##### format specifier will be displayed as 123, while formatted with 00000 specifier it will be displayed as 00123. \nNumber 0, formatted with # format specifier will amount to an empty string, but with #0 specifier, it will be displayed as 0.", IsRequired = false, DefaultValue = @"")]
        public virtual string NumberFormat { get; set; } = @"";

        public abstract bool IncludeDeleted { get; set; }

        public abstract IEnumerable<Grouping> GroupBy { get; set; }

        public abstract INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop);

        /// <summary>
        /// Returns null if obj or prop is null or prop has no resolved ID, so callers must check
        /// the result before searching.
        /// </summary>
        public MFSearchBuilder GroupingSearchConditions(ObjVerEx obj, MFIdentifier prop)
        {
            if (obj == null || prop == null || !prop.IsIDAvailable)
                return null;

            var searchConditions = new MFSearchBuilder(obj.Vault);

            // When IncludeDeleted is true, no deletion filter is added, so both deleted and live
            // objects match.
            if (IncludeDeleted == false)
                searchConditions = searchConditions.Deleted(false);

            searchConditions = searchConditions.PropertyNotMissing(prop);

            // A null GroupBy gives an empty array, so no grouping conditions are added; entries
            // that are null, of another kind, or lack a resolved property ID are dropped.
            var groupings = GroupBy?.Where(g => g?.GroupingType == GroupingType.Property && g.Property != null && g.Property.IsIDAvailable).OrderBy(p => p.Property.ID).ToArray() ?? new Grouping[0];

            foreach (var group in groupings)
            {
                if (group == null)
                    continue;

                // The result of AddGroupingCondition is not kept, so any condition it adds has to
                // be placed on searchConditions itself.
                group.AddGroupingCondition(searchConditions, obj);

            }

            // Sorting by property ID and then by operator keeps two conditions on the same
            // property in a stable order.
            groupings = GroupBy?.Where(g => g?.GroupingType == GroupingType.PropertyCondition && g.PropertyCondition?.Property != null && g.PropertyCondition.Property.IsIDAvailable).OrderBy(g => g.PropertyCondition.Property.ID).ThenBy(g => g.PropertyCondition.OperatorDropdown).ToArray() ?? new Grouping[0];

            foreach (var group in groupings)
            {
                if (group == null)
                    continue;

                group.AddGroupingCondition(searchConditions, obj);

            }

            groupings = GroupBy?.Where(g => g?.GroupingType == GroupingType.StatusField && g.StatusField != null).OrderBy(g => g.StatusField.Field).ToArray() ?? new Grouping[0];

            foreach (var group in groupings)
            {
                if (group == null)
                    continue;

                group.AddGroupingCondition(searchConditions, obj);

            }


            // Status field conditions are sorted by field and then by operator, like the property
            // conditions above.
            groupings = GroupBy?.Where(g => g?.GroupingType == GroupingType.StatusFieldCondition && g.StatusFieldCondition != null).OrderBy(g => g.StatusFieldCondition.Field).ThenBy(g => g.StatusFieldCondition.Operator).ToArray() ?? new Grouping[0];

            foreach (var group in groupings)
            {
                if (group == null)
                    continue;

                group.AddGroupingCondition(searchConditions, obj);

            }

            // Example: GroupBy lists a StatusField grouping before a Property grouping; the
            // property condition is still added first, because the kinds are processed in a fixed
            // order regardless of their order in the list.
            return searchConditions;
        }
    }
}
