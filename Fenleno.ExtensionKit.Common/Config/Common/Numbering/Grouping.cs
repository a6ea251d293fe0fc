/*
 * Holds one configured way of grouping objects and turns it into search conditions tied to a given
 * object. The editor shows only the field that matches the chosen GroupingType, and
 * AddGroupingCondition hands the caller's MFSearchBuilder to the matching private helper. That
 * helper reads the current object and narrows the search. Each helper returns without change when
 * the builder, its Conditions or the object is null, so a bad call leaves the search as it was.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Xml.Serialization;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Common.Numbering
{
    [System.Runtime.Serialization.DataContract]
    public class Grouping
    {
        /// <summary>
        /// Nullable and not required in serialized data, so it can be absent. Null means
        /// AddGroupingCondition adds nothing.
        /// </summary>
        private GroupingType? groupingType;

        private MFIdentifier propertyGrouping;

        private Fenleno.ExtensionKit.Common.Config.Common.Conditions.PropertyCondition propertyConditionGrouping;

        private StatusField statusFieldGrouping;

        private Fenleno.ExtensionKit.Common.Config.Common.Conditions.StatusFieldCondition statusFieldConditionGrouping;

        /// <summary>
        /// The editor requires a choice even though deserialization accepts it missing. The
        /// ShowWhen expressions on the other members compare against this property's enum value
        /// names.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 0, Name = "GroupingType", IsRequired = false), JsonConfEditor(IsRequired = true, Label = "Group by")]
        public GroupingType? GroupingType
        {
            get => groupingType;
            set => this.groupingType = value;
        }

        /// <summary>
        /// AllowEmpty lets this stay unset when another grouping type is chosen.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [System.Runtime.Serialization.DataMember(Order = 1, Name = "Property")]
        [JsonConfEditor(IsRequired = false, Label = "Property", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'GroupingType' && .value == 'Property' } }", HelpText = "Property for grouping.")]
        public MFIdentifier Property
        {
            get => this.propertyGrouping;
            set => this.propertyGrouping = value;
        }

        /// <summary>
        /// Shares Order 1 with the other grouping members. Only the one selected by GroupingType is
        /// read.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1, Name = "PropertyCondition")]
        [JsonConfEditor(IsRequired = false, Label = "Property condition", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'GroupingType' && .value == 'PropertyCondition' } }", HelpText = "Property condition for grouping.")]
        public Fenleno.ExtensionKit.Common.Config.Common.Conditions.PropertyCondition PropertyCondition
        {
            get => this.propertyConditionGrouping;
            set => this.propertyConditionGrouping = value;
        }

        [System.Runtime.Serialization.DataMember(Order = 1, Name = "StatusField")]
        [JsonConfEditor(IsRequired = false, Label = "Status field", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'GroupingType' && .value == 'StatusField' } }", HelpText = "Status field for grouping.")]
        public StatusField StatusField
        {
            get => this.statusFieldGrouping;
            set => this.statusFieldGrouping = value;
        }

        [System.Runtime.Serialization.DataMember(Order = 1, Name = "StatusFieldCondition")]
        [JsonConfEditor(IsRequired = false, Label = "Status field condition", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'GroupingType' && .value == 'StatusFieldCondition' } }", HelpText = "Status field condition for grouping.")]
        public Fenleno.ExtensionKit.Common.Config.Common.Conditions.StatusFieldCondition StatusFieldCondition
        {
            get => this.statusFieldConditionGrouping;
            set => this.statusFieldConditionGrouping = value;
        }

        public void AddGroupingCondition(MFSearchBuilder sb, ObjVerEx obj)
        {
            // There is no default case, so a null GroupingType or an unlisted value leaves the
            // search ungrouped.
            switch (this.GroupingType)
            {
                case Numbering.GroupingType.Property:
                    this.PropertyGrouping(sb, obj);
                    break;

                case Numbering.GroupingType.PropertyCondition:
                    this.PropertyConditionGrouping(sb, obj);
                    break;

                case Numbering.GroupingType.StatusField:
                    this.StatusFieldGrouping(sb, obj);
                    break;

                case Numbering.GroupingType.StatusFieldCondition:
                    this.StatusFieldConditionGrouping(sb, obj);
                    break;
            }
        }

        private void StatusFieldGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            // The type pattern fails on a null StatusField or Field, so an incomplete status-field
            // setting adds no condition instead of throwing.
            if (sb?.Conditions is null || obj is null || !(this.StatusField?.Field is StatusFieldType))
                return;

            // StatusField builds the condition itself from the object's value for the configured
            // field.
            this.StatusField?.AddToSearchConditions(sb.Conditions, obj);
        }

        private void StatusFieldConditionGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions is null || obj is null)
                return;

            // A null StatusFieldCondition adds nothing.
            this.StatusFieldCondition?.AddToSearchConditions(sb.Conditions, obj);
        }

        private void PropertyGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions is null || obj is null)
                return;

            // Narrows the search to objects that share this object's value for the configured
            // property. If the object has no such property, the value passed is null.
            sb.PropertyExt(this.Property, obj.GetProperty(this.Property)?.TypedValue);
        }

        private void PropertyConditionGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions is null || obj is null)
                return;

            // A null PropertyCondition adds nothing. Otherwise it writes its own conditions
            // straight into sb.Conditions.
            this.PropertyCondition?.AddToSearchConditions(sb.Conditions, obj);
        }
    }
}
