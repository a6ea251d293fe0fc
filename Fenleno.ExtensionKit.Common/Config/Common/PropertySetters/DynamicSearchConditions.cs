/*
 * Holds a configurable list of extended property conditions used as dynamic vault search filters.
 * It is serialized as a data contract and edited in the VAF JSON configuration editor.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    /// <summary>
    /// Contains array of conditions grouped per object type
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "ObjType")]
    public class DynamicSearchConditions
    {
        /// <summary>
        /// Starts as an empty list, so a new instance exposes no conditions instead of null. The
        /// setter accepts any value, including null.
        /// </summary>
        IEnumerable<PropertyConditionExt> _dynamicVaultSearchConditions = new List<PropertyConditionExt>();

        [DataMember(Order = 1, Name = "DynamicVaultSearchConditions")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search condition", Label = "Dynamic search conditions", HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. \nMultiple search filters are combined with OR operator (at least one must be satisfied). \nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).")]
        public IEnumerable<PropertyConditionExt> DynamicVaultSearchConditions
        {
            get { return _dynamicVaultSearchConditions; }
            set { _dynamicVaultSearchConditions = value; }
        }

    }
}
