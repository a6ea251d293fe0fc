using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ObjectModel;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    /// <summary>
    /// Wraps VAF's SearchConditionsExtender with automatic object type detection
    /// based on class property conditions in the search filter.
    /// </summary>
    public static class ObjectTypeResolver
    {
        /// <summary>
        /// Adds an object type status condition when the class property is in the filter
        /// and no object type condition is present yet.
        /// </summary>
        public static void ApplyAutoObjectType(
            SearchConditions conditions,
            Vault vault,
            IEnumerable<PropertyConditionExt> propertyConditions)
        {
            // Any missing input leaves the conditions unchanged rather than throwing.
            if (conditions == null || vault == null || propertyConditions == null)
            {
                return;
            }

            // If object type already explicitly set in filter, don't auto-set
            if (HasObjectTypeStatusCondition(conditions))
            {
                return;
            }

            // Try to get object type from class conditions
            int? classValue = GetObjectTypeFromClassConditions(propertyConditions.ToList(), vault);
            
            // Nothing is added when no single equal-to class condition exists, so the search keeps
            // spanning all object types.
            if (classValue.HasValue)
            {
                // Add object type status condition
                conditions.AddStatusCondition(
                    MFStatusType.MFStatusTypeObjectTypeID,
                    MFConditionType.MFConditionTypeEqual,
                    MFDataType.MFDatatypeLookup,
                    classValue.Value
                );
            }
        }

        /// <summary>
        /// Extracts object type ID from class property conditions.
        /// </summary>
        private static int? GetObjectTypeFromClassConditions(
            List<PropertyConditionExt> propertyConditions,
            Vault vault)
        {
            if (propertyConditions == null || !propertyConditions.Any())
            {
                return null;
            }

            // Find class property condition (property 100)
            var classCondition = propertyConditions
                .FirstOrDefault(c => c?.Property?.ID == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass);

            // Only an equal-to operator pins exactly one class; other operators such as not-equal
            // or one-of cannot be mapped to a single object type.
            if (classCondition == null || 
                classCondition.Operator != MFConditionTypeExt.MFConditionTypeEqual)
            {
                return null;
            }

            // Get class ID from lookup value
            int classId = classCondition.Value.CreateStaticTypedValue(vault, true).GetLookupID();

            // Convert class ID to object type ID
            var objectClass = vault.ClassOperations.GetObjectClass(classId);
            return objectClass.ObjectType;
        }

        /// <summary>
        /// Check if search conditions already contain an explicit object type filter.
        /// </summary>
        private static bool HasObjectTypeStatusCondition(SearchConditions conditions)
        {
            if (conditions == null)
            {
                return false;
            }

            // SearchConditions is a COM collection indexed from 1, so the loop runs from 1 to
            // Count inclusive.
            for (int i = 1; i <= conditions.Count; i++)
            {
                var condition = conditions[i];
                if (condition?.Expression?.Type == MFExpressionType.MFExpressionTypeStatusValue &&
                    condition.Expression.DataStatusValueType == MFStatusType.MFStatusTypeObjectTypeID)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
