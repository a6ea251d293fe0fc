/*
 * Converts an M-Files TypedValue to another data type in two steps: it first reads the source
 * through the ConvertToNetType reader for the target, then builds a new value with the matching
 * TypedValueCreate factory. Lookup targets take the source as text and treat it as item names,
 * which are found or, if createIfNotExists is set, created in the given vault and value list. Any
 * target type that the switch does not name gives an empty TypedValue of that type.
 */
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class TypedValueConvert
    {
        public static TypedValue ConvertTo(this TypedValue from, MFDataType to, Vault vault, int valueListId, bool createIfNotExists = false, int classId = -1, int searchTimeoutInSeconds = 60, int ownerItemId = -1,
            int parentItemId = -1)
        {
            switch (to)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // ToText rounds fractional numbers to two decimals first, so a floating 1.239
                    // becomes text formatted from 1.24.
                    return TypedValueCreate.CreateTextTypedValue(to, ConvertToNetType.ToText(from));
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(to, ConvertToNetType.ToInt(from));
                case MFDataType.MFDatatypeFloating:
                    // The value passes through float, so a double keeps only single precision,
                    // about seven significant digits.
                    return TypedValueCreate.CreateFloatingTypedValue(to, ConvertToNetType.ToFloat(from));
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(to, ConvertToNetType.ToLong(from));
                case MFDataType.MFDatatypeBoolean:
                    return TypedValueCreate.CreateBooleanTypedValue(to, ConvertToNetType.ToBool(from));
                case MFDataType.MFDatatypeDate:
                    return TypedValueCreate.CreateDateTypedValue(to, ConvertToNetType.ToDateTime(from));
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(to, ConvertToNetType.ToDateTime(from));
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(to, ConvertToNetType.ToDateTime(from));
                case MFDataType.MFDatatypeLookup:
                    return TypedValueCreate.CreateLookupTypedValueByName(ConvertToNetType.ToText(from), valueListId, vault, createIfNotExists, classId,
                        searchTimeoutInSeconds, ownerItemId, parentItemId);
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(ConvertToNetType.ToText(from), valueListId, vault, createIfNotExists, classId,
                        searchTimeoutInSeconds, ownerItemId, parentItemId, ";");
                default:
                    return TypedValueCreate.CreateEmptyTypedValue(to);
            }
        }
    }
}
