/*
 * Holds two lookup-mapping choices shared by derived result types, and each is shown in the editor
 * only when the sibling ResultType names the matching lookup kind.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    [DataContract]
    public abstract class LookupResultTypeBase
    {
        /// <summary>
        /// Shown only for ResultType ObjectLookup. The editor proposes ObjectName, but with no
        /// initializer a new instance holds the enum's zero value.
        /// </summary>
        [DataMember(Order = 11, Name = nameof(MapObjectLookupBy))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ObjectLookupResultTypeExt.ObjectName,
            Hidden = true,
            Label = "Map Object lookup by",
            ShowWhen = ".parent._children{.key == 'ResultType' && (.value == 'ObjectLookup') }",
            HelpText = "How to map result of object lookup property.")]
        public virtual ObjectLookupResultTypeExt MapObjectLookupBy { get; set; }

        /// <summary>
        /// The value-list counterpart, shown only for ResultType ValueListLookup, with
        /// ValueListItemName proposed by the editor.
        /// </summary>
        [DataMember(Order = 12, Name = nameof(MapValueListLookupBy))]
        [JsonConfEditor(
            IsRequired = false,
            Hidden = true,
            DefaultValue = ValueListLookupResultType.ValueListItemName,
            Label = "Map Value list lookup by",
            ShowWhen = ".parent._children{.key == 'ResultType' && (.value == 'ValueListLookup') }",
            HelpText = "How to map result of value list lookup property.")]
        public virtual ValueListLookupResultType MapValueListLookupBy { get; set; }
    }
}
