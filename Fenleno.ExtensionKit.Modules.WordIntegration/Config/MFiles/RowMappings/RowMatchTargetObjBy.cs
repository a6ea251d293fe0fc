using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.RowMappings
{
    /// <summary>
    /// Holds the conditions a target object must meet to be updated from a Word row. All conditions
    /// must hold, so the conditions are combined with AND.
    /// </summary>
    [DataContract]
    public class RowMatchTargetObjBy
    {
        /// <summary>
        /// M-Files status field or target object property condition for matching with data from Word document.
        /// </summary>
        [DataMember(Order = 1, Name = "RowStatusFieldPropertyConditions")]
        [JsonConfEditor(IsRequired = false, Label = "Row conditions", ChildName = "Row condition", HelpText = "Status field or property conditions to match target objects with data from word document. \nOnly matched targets will be updated with data from word document.")]
        public IEnumerable<RowStatusFieldProperty> RowStatusFieldPropertyCondition { get; set; }

        /// <summary>
        /// Checks two objects if they match based on criteria.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="wordRow"></param>        
        /// <param name="statusFieldValues"></param>        
        /// <param name="index">Index of wordRow to be matched</param>
        /// <returns></returns>
        public bool Matches(ObjVerEx target, List<PropertyValue> wordRow, int index, Dictionary<string, List<string>> statusFieldValues)
        {
            // A missing target never matches, so no object is updated.
            if (target == null)
                return false;

            // With no conditions list, nothing matches. An empty list is different: the loop below
            // runs zero times and every object matches.
            if (RowStatusFieldPropertyCondition == null)         
                return false;

            // Stops at the first failed condition. The order of conditions only changes how much
            // work is done, never the result.
            foreach (var statusFieldProperty in RowStatusFieldPropertyCondition)
                if (!IsMatchedFieldOrProperty(target, statusFieldProperty, wordRow, statusFieldValues, index))
                    return false;

            return true;
        }
       
        /// <summary>
        /// Method that checks if status field value or property value from word document row match value of property value or field with the same name from target object.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="wordRow"></param>
        /// <param name="statusFieldValues"></param>
        /// <param name="statusFieldProperty"></param>
        /// <param name="index"></param>        
        /// <returns></returns>
        public bool IsMatchedFieldOrProperty(ObjVerEx target, RowStatusFieldProperty statusFieldProperty, IEnumerable<PropertyValue> wordRow, Dictionary<string, List<string>> statusFieldValues, int index)
        {         
            switch (statusFieldProperty.Field)
            {
                // Both status cases look up the Word values by the enum name, for example
                // "ObjectId". The index picks which Word row's value in that list is compared.
                case StatusFieldTypeExt.ID:
                    string statusString = target.ID.ToString();
                    var statusFieldRowObjectID = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    string wordRowValueObjectID = statusFieldRowObjectID.Value[index];
                    // This is an exact string comparison. Target ID 42 matches "42" but not "042"
                    // or " 42".
                    return statusString == wordRowValueObjectID;
                case StatusFieldTypeExt.ExternalID:
                    string displayStatusString = target.Info.DisplayID;
                    var statusFieldRowDisplayID = statusFieldValues.SingleOrDefault(s => s.Key == statusFieldProperty.Field.ToString());
                    string wordRowValueDisplayID = statusFieldRowDisplayID.Value[index];
                    return displayStatusString == wordRowValueDisplayID;
                // Compares display values, not typed values. A Word row without this property
                // gives null, which matches only if the target's display value is also null.
                case StatusFieldTypeExt.Property:
                    var propertyValue = wordRow.SingleOrDefault(p => p.PropertyDef == statusFieldProperty.Property.ID);
                    string value = propertyValue != null ? propertyValue.Value.DisplayValue : null;
                    var targetPropertyValue = target.Properties.GetProperty(statusFieldProperty.Property.ID);
                    return targetPropertyValue != null && targetPropertyValue.Value.DisplayValue == value;
                // Any other field kind never matches, so the whole condition set fails.
                default:
                    return false;
            }
        }
    }
}
