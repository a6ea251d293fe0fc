// Stand-in for the VAF's SearchConditions.AddPropertyCondition(propertyDef, conditionType, typedValue | dataType+value) (Fenleno.ExtensionKit.Modules.AutoNumberingProperties/Fenleno.ExtensionKit.VAF/Fenleno.ExtensionKit.Modules.Notifications/Fenleno.ExtensionKit.Modules.AutoStateTransition/Fenleno.ExtensionKit.Common).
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
}
