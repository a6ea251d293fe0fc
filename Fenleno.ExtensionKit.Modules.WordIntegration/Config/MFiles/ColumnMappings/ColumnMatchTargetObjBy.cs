using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.ColumnMappings
{
    /// <summary>
    /// For matching target object with word column
    /// </summary>
    [DataContract]
    public class ColumnMatchTargetObjBy
    {
        /// <summary>
        /// Column conditions
        /// </summary>
        [DataMember(Order = 1, Name = "ColumnStatusFieldPropertyCondition")]
        [JsonConfEditor(IsRequired = false, Label = @"Column conditions", HelpText =
            "Status field or property conditions to match target objects with data from word document. \nOnly matched targets will be updated with data from word document.",
            ChildName = @"Column condition")]
        public IEnumerable<ColumnStatusFieldProperty> ColumnStatusFieldPropertyCondition { get; set; }

        /// <summary>
        /// Check if target is matched
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="wordRow">Row in word table</param>
        /// <param name="index">Index of the row in the context</param>
        /// <param name="statusFieldValues">Dictionary of evaluated status fields</param>
        /// <returns>True if the target meets all column conditions</returns>
        public bool Matches(ObjVerEx target, List<MFilesAPI.PropertyValue> wordRow, int index, Dictionary<string, List<string>> statusFieldValues)
        {
            // A null target never matches, so no update is made for it.
            if (target is null)
            {
                return false;
            }

            // With no conditions configured, no target matches, so nothing is updated rather than
            // everything.
            if (this.ColumnStatusFieldPropertyCondition is null)
            {
                return false;
            }

            // Conditions are ANDed: the first failing one ends the check, so later conditions are
            // not evaluated.
            foreach (var statusFieldProperty in this.ColumnStatusFieldPropertyCondition)
            {
                if (this.IsMatchedFieldOrProperty(target, statusFieldProperty, wordRow, statusFieldValues, index) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks whether the target matches a status field or property condition.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="statusFieldProperty">Status field or property</param>
        /// <param name="wordRow">Word data from specific row</param>
        /// <param name="statusFieldValues">Dictionary of evaluated status fields</param>
        /// <param name="index">Index of the row in the context</param>
        /// <returns>True if the condition is met</returns>
        public bool IsMatchedFieldOrProperty(ObjVerEx target, ColumnStatusFieldProperty statusFieldProperty, IEnumerable<MFilesAPI.PropertyValue> wordRow, 
            Dictionary<string, List<string>> statusFieldValues, int index)
        {
            switch (statusFieldProperty.Field)
            {
                case Common.Config.Common.StatusFieldTypeExt.ID:
                    var objId = target.ID;
                    // Status field values are keyed by the enum name, so the key must equal
                    // Field.ToString(), and at most one entry may carry it.
                    var keyValuePair = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    // Each status field holds one value per row; index selects this row's value,
                    // so the list must have more than index entries.
                    var statusFieldObjId = keyValuePair.Value[index];
                    // Compared as text, so the row value must be the plain decimal ID, e.g. 42
                    // matches "42" but not "042".
                    return objId.ToString() == statusFieldObjId;
                case Common.Config.Common.StatusFieldTypeExt.ExternalID:
                    var objDispId = target.Info.DisplayID;
                    var keyValuePairObjDispId = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    var statusFieldObjDispId = keyValuePairObjDispId.Value[index];
                    return objDispId == statusFieldObjDispId;
                case Common.Config.Common.StatusFieldTypeExt.Property:
                    // Only the first configured condition column decides; at most one word row
                    // value may use this property definition.
                    var columnPropertyValue = wordRow.SingleOrDefault(p => p.PropertyDef == statusFieldProperty.Property.ID);
                    // A missing column value gives null, which matches only a target whose display
                    // value is also null.
                    var propValue = columnPropertyValue?.Value.DisplayValue;
                    var propertyValueFromTarget = target.Properties.GetProperty(statusFieldProperty.Property.ID);
                    if (propertyValueFromTarget is null)
                    {
                        return false;
                    }
                    var propertyValueFromTargetDisplay = propertyValueFromTarget.Value.DisplayValue;
                    return propValue == propertyValueFromTargetDisplay;
            }
            // Any other field type never matches, which makes the whole target unmatched.
            return false;
        }
    }
}
