// Stand-in for two VAF helpers the parts call (callers in 004/007/011/026/
// 012, 007 triggers): SearchConditions.AddPropertyCondition(propertyDef, conditionType, typedValue | dataType+value)
// (also called as SearchConditionsExtender.AddPropertyCondition(conditions, ...)), and SearchConditionsJA.IsMatch(obj, returnIfNoConditions[,
// timeout]) (026 names the bool): whether an object meets a configured condition list, checked by a real search in the vault.
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsExtender
    {
        public static SearchConditions AddPropertyCondition(this SearchConditions conditions, int propertyDef, MFConditionType conditionType, TypedValue value)
        {
            var c = new SearchCondition { ConditionType = conditionType };
            c.Expression.SetPropertyValueExpression(propertyDef);
            if (value != null) c.TypedValue = value.Clone();
            conditions.Add(-1, c);
            return conditions;
        }

        public static SearchConditions AddPropertyCondition(this SearchConditions conditions, int propertyDef, MFConditionType conditionType, MFDataType dataType, object value)
        {
            var tv = new TypedValue();
            if (value == null) tv.SetValueToNULL(dataType);
            else tv.SetValue(dataType, value);
            return conditions.AddPropertyCondition(propertyDef, conditionType, tv);
        }
    }

    public static class SearchConditionsJAExtensions
    {
        /// <summary>
        /// True when the object (this version) meets every condition; an empty condition list gives returnIfNoConditions.
        /// searchTimeoutInSeconds is accepted for the callers' sake (the in-memory search does not time out).
        /// </summary>
        public static bool IsMatch(this SearchConditionsJA conditions, ObjVerEx obj, bool returnIfNoConditions, int searchTimeoutInSeconds = 0)
        {
            if (conditions == null || obj?.Vault == null || obj.ObjVer == null)
                return false;
            if (conditions.Count == 0)
                return returnIfNoConditions;
            return conditions.IsMatch(obj.Vault, obj.ObjVer);
        }
    }
}
