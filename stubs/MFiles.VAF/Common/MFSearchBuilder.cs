// Stand-in for MFiles.VAF.Common.MFSearchBuilder (continued): FilterString (Fenleno.ExtensionKit.Modules.AutoNumberingProperties AutoNumber).
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class MFSearchBuilder
    {
        /// <summary>The builder's conditions as one text (expression, operator, value per condition; Fenleno.ExtensionKit.Modules.AutoNumberingProperties AutoNumber keys its
        /// per-group counters with it): the same conditions give the same text.</summary>
        public string FilterString => string.Join(";", Conditions.Cast<SearchCondition>().Select(c =>
        {
            var e = c.Expression;
            string expr;
            switch (e.Type)
            {
                case MFExpressionType.MFExpressionTypePropertyValue: expr = "P" + e.DataPropertyValuePropertyDef; break;
                case MFExpressionType.MFExpressionTypeStatusValue: expr = "S" + (int)e.DataStatusValueType; break;
                case MFExpressionType.MFExpressionTypeTypedValue: expr = "T" + (int)e.DataTypedValueDataType + "." + e.DataTypedValueValueList; break;
                default: expr = e.Type.ToString(); break;
            }
            var tv = c.TypedValue;
            var value = tv == null || tv.IsNULL() ? ""
                : tv.DataType == MFDataType.MFDatatypeLookup || tv.DataType == MFDataType.MFDatatypeMultiSelectLookup
                    ? string.Join(",", tv.GetValueAsLookups().Cast<Lookup>().Select(l => l.Item))
                    : tv.GetValueAsUnlocalizedText();
            return expr + " " + (int)c.ConditionType + " " + value;
        }));
    }
}
