/*
 * Decides whether an existing M-Files object belongs to one Excel row by checking configured
 * conditions against the object's ID, display ID or a property value. Matches walks the conditions
 * and stops at the first one that fails, and IsMatchedFieldOrProperty checks a single condition.
 * ID and display ID values are read from statusFieldValues, which holds one list per field indexed
 * by row, while property values are read from the row's PropertyValue list.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.RowMappings
{
    [DataContract]
    public class RowMatchTargetObjBy
    {
        [DataMember(Order = 1, Name = "RowStatusFieldPropertyConditions")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Row conditions",
            ChildName = "Row condition",
            HelpText = "Status field or property conditions to match target objects with data from excel document. \nOnly matched targets will be updated with data from excel document.")]
        public IEnumerable<RowStatusFieldProperty> RowStatusFieldPropertyCondition { get; set; }

        /// <summary>
        /// A null target or null condition list gives false, while an empty list gives true because
        /// no condition can fail.
        /// </summary>
        public bool Matches(ObjVerEx target, List<PropertyValue> excelRow, int index, Dictionary<string, List<string>> statusFieldValues)
        {
            if (target == null)
                return false;

            if (RowStatusFieldPropertyCondition == null)
                return false;

            foreach (var s in RowStatusFieldPropertyCondition)
            {
                if (!IsMatchedFieldOrProperty(target, s, excelRow, statusFieldValues, index))
                    return false;
            }

            return true;
        }

        public static bool IsMatchedFieldOrProperty(ObjVerEx target, RowStatusFieldProperty statusFieldProperty, IEnumerable<PropertyValue> excelRow, Dictionary<string, List<string>> statusFieldValues, int index)
        {
            switch (statusFieldProperty.Field)
            {
                case StatusFieldTypeExt.ID:
                    string objID = target.ID.ToString();
                    // The dictionary key is the enum name, such as "ID", and the list for that key
                    // must have an entry at index.
                    string idValue = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString()).Value[index];

                    return objID == idValue;
                case StatusFieldTypeExt.ExternalID:
                    string displayId = target.Info.DisplayID;
                    string displayIdValue = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString()).Value[index];

                    return displayId == displayIdValue;
                case StatusFieldTypeExt.Property:
                    // The Excel row must hold at most one value for this property definition, or
                    // SingleOrDefault throws.
                    string excelPropValue = excelRow.SingleOrDefault(p => p.PropertyDef == statusFieldProperty.Property.ID)?.Value.DisplayValue;
                    var targetProperty = target.Properties.GetProperty(statusFieldProperty.Property.ID);
                    string targetPropValue = targetProperty?.Value.DisplayValue;

                    // A property missing on the target never matches. Values are compared by
                    // display text, so "5" equals "5" whatever the underlying data type.
                    return targetProperty != null && targetPropValue == excelPropValue;
                // Any other field type fails the condition, which makes Matches return false.
                default:
                    return false;
            }
        }
    }
}
