/*
 * Holds the dynamic search filters that a trigger source object must match, stored as a list of
 * property conditions. The list starts empty, so an unconfigured filter is an empty sequence
 * rather than null.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    [DataContract]
    [JsonConfEditor(NameMember = "ObjType")]
    public class DynamicTriggerSourceFilter
    {
        [DataMember(Order = 1, Name = "DynamicSearchConditionFilters")]
        [JsonConfEditor(Label = "Dynamic search filters", ChildName = "Dynamic search filter", HelpText = "Optional dynamic search filters that the object must match. \nMultiple search conditions are combined with OR operator (at least one must be satisfied). \nMultiple search filters inside a single search condition are combined with AND operator (all must be satisfied).")]
        public IEnumerable<PropertyConditionExt> DynamicFilterConditions { get; set; } = new List<PropertyConditionExt>();
    }
}
