/*
 * Adds conditions to a search, drawn from a given object's values, according to one of four
 * grouping kinds. GroupingType picks the kind, and the editor shows only the matching setting.
 * AddGroupingCondition dispatches on GroupingType to the branch for that setting. Each branch
 * leaves the builder untouched when the builder, its conditions, the object or the selected
 * setting is missing.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;


namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    [DataContract]
    public class Grouping
    {
      #region GroupingType
    /// <summary>
    /// Nullable and required in the editor; when it is null, no grouping condition is added.
    /// </summary>
    [DataMember(Order = 0, Name = "GroupingType")]
    [JsonConfEditor(
        IsRequired = true,
        Label = "Group by")]
        public GroupingType? GroupingType { get; set; }
        #endregion

        #region Property
       
       
        /// <summary>
        /// Hidden unless the sibling GroupingType value is Property; the same ShowWhen pattern
        /// reveals each of the other settings only for its own grouping type.
        /// </summary>
        [DataMember(Order = 1, Name = "Property")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property",
            HelpText = "Property for grouping.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{.key == 'GroupingType' && .value == 'Property' } }")]
      
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier Property { get; set; }
        #endregion

        #region PropertyCondition
        [DataMember(Order = 1, Name = "PropertyCondition")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Property condition",
            HelpText = "Property condition for grouping.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{.key == 'GroupingType' && .value == 'PropertyCondition' } }")]

        public PropertyCondition PropertyCondition { get; set; }
        #endregion

        #region StatusField
        [DataMember(Order = 1, Name = "StatusField")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Status field",
            HelpText = "Status field for grouping.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'GroupingType' && .value == 'StatusField' } }")]
        public StatusField StatusField { get; set; }
        #endregion

        #region StatusFieldCondition
        [DataMember(Order = 1, Name = "StatusFieldCondition")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Status field condition",
            HelpText = "Status field condition for grouping.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{.key == 'GroupingType' && .value == 'StatusFieldCondition' } }")]


        public StatusFieldCondition StatusFieldCondition { get; set; }
        #endregion

        /// <summary>
        /// Adds the conditions of at most one grouping to sb, chosen by GroupingType; settings for
        /// unselected types are ignored even if they are filled in.
        /// </summary>
        public void AddGroupingCondition(MFSearchBuilder sb, ObjVerEx obj)
        {
            switch (GroupingType)
            {
                case Common.Numbering.GroupingType.Property:
                    PropertyGrouping(sb, obj);
                    break;
                case Common.Numbering.GroupingType.PropertyCondition:
                    PropertyConditionGrouping(sb, obj);
                    break;
                case Common.Numbering.GroupingType.StatusField:
                    StatusFieldGrouping(sb, obj);
                    break;
                case Common.Numbering.GroupingType.StatusFieldCondition:
                    StatusFieldConditionGrouping(sb, obj);
                    break;
                // A null GroupingType, or any value without a case, adds nothing.
                default:
                    break;
            }
        }

        void StatusFieldGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions == null || obj == null )
                return;
            StatusField statusField = StatusField;
            // A status field whose Field is not set is ignored rather than added as an incomplete
            // condition.
            if (statusField?.Field == null)
                return;
            statusField.AddToSearchConditions(sb.Conditions,obj);
        }

        void StatusFieldConditionGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions == null || obj == null)
                return;
            StatusFieldCondition statusFieldCondition = StatusFieldCondition;
            if (statusFieldCondition == null)
                return;
            statusFieldCondition.AddToSearchConditions(sb.Conditions, obj);
        }

        void PropertyGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions == null || obj == null)
                return;
            // Adds a condition on Property using the object's current value for it; when the
            // object has no such property, null is passed as the value.
            sb.PropertyExt(Property, obj.GetProperty(Property)?.TypedValue);
        }

        /// <summary>
        /// Delegates entirely to the configured PropertyCondition, which builds its own conditions
        /// from obj.
        /// </summary>
        void PropertyConditionGrouping(MFSearchBuilder sb, ObjVerEx obj)
        {
            if (sb?.Conditions == null || obj == null)
                return;
            PropertyCondition propertyCondition = PropertyCondition;
            if (propertyCondition == null)
                return;
            propertyCondition.AddToSearchConditions(sb.Conditions,obj);
        }


    }
}
