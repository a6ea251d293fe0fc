// Stand-in for the VAF's SearchConditions.AddStatusCondition (Fenleno.ExtensionKit.VAF/Fenleno.ExtensionKit.Common status-field conditions).
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsStatusExtender
    {
        /// <summary>Adds the condition "status field (object type, id, version, deleted, ...) compares to value".</summary>
        public static SearchConditions AddStatusCondition(this SearchConditions conditions, MFStatusType statusType, MFConditionType conditionType, MFDataType dataType, object value)
        {
            var c = new SearchCondition { ConditionType = conditionType };
            c.Expression.SetStatusValueExpression(statusType);
            var tv = new TypedValue();
            if (value == null) tv.SetValueToNULL(dataType);
            else tv.SetValue(dataType, value);
            c.TypedValue = tv;
            conditions.Add(-1, c);
            return conditions;
        }
    }
}
