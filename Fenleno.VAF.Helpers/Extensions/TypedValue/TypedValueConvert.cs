/*
 * Turns an M-Files typed value into a new typed value of another data type. The source is first
 * read as a plain .NET value through ConvertToNetType, and the matching TypedValueCreate builder
 * then wraps it in the target type. For lookups, the source text is used as an item name within a
 * value list of the vault.
 */
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    public static class TypedValueConvert
    {
        /// <summary>
        /// Convert one metadata type to another metadata type
        /// </summary>
        public static MFilesAPI.TypedValue ConvertTo(this MFilesAPI.TypedValue from, MFDataType to, MFilesAPI.Vault vault, int valueListId, bool createIfNotExists = false, int classId = -1, int searchTimeoutInSeconds = 60, int ownerItemId = -1, int parentItemId = -1)
        {
            // Only the target type picks the branch; the source type is never checked, so each
            // conversion relies on ConvertToNetType reading whatever the source holds.
            switch (to)
            {
                // Text
                case MFDataType.MFDatatypeMultiLineText:
                // Multi-line and single-line text share one path; passing `to` through keeps the
                // exact requested text type on the result.
                case MFDataType.MFDatatypeText:
                    return TypedValueCreate.CreateTextTypedValue(to, ConvertToNetType.ToText(from));

                // Integers
                case MFDataType.MFDatatypeInteger:
                    return TypedValueCreate.CreateIntegerTypedValue(to, ConvertToNetType.ToInt(from));

                // Decimal
                case MFDataType.MFDatatypeFloating:
                    return TypedValueCreate.CreateFloatingTypedValue(to, ConvertToNetType.ToFloat(from));

                // Large Integers
                case MFDataType.MFDatatypeInteger64:
                    return TypedValueCreate.CreateInteger64TypedValue(to, ConvertToNetType.ToLong(from));

                case MFDataType.MFDatatypeBoolean:
                    return TypedValueCreate.CreateBooleanTypedValue(to, ConvertToNetType.ToBool(from));

                // Dates
                case MFDataType.MFDatatypeDate:
                    // Date, time and timestamp targets all read the same DateTime from the source;
                    // only the builder that is called decides what the result keeps.
                    return TypedValueCreate.CreateDateTypedValue(to, ConvertToNetType.ToDateTime(from));

                // Time
                case MFDataType.MFDatatypeTime:
                    return TypedValueCreate.CreateTimeTypedValue(to, ConvertToNetType.ToDateTime(from));

                // Timestamps
                case MFDataType.MFDatatypeTimestamp:
                    return TypedValueCreate.CreateTimestampTypeValue(to, ConvertToNetType.ToDateTime(from));

                // Lookups
                case MFDataType.MFDatatypeLookup:
                    // The vault, createIfNotExists, classId, timeout, owner and parent arguments
                    // are used only by this branch and the multi-select one below; every other
                    // target ignores them.
                    return TypedValueCreate.CreateLookupTypedValueByName(vault, ConvertToNetType.ToText(from), valueListId, createIfNotExists, classId, searchTimeoutInSeconds, ownerItemId, parentItemId);

                // Multi Select Lookup
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(vault, ConvertToNetType.ToText(from), valueListId, createIfNotExists, classId, searchTimeoutInSeconds, ownerItemId, parentItemId);

                default:
                    // Any other target type yields an empty value of that type instead of an
                    // error, so the source value is dropped.
                    return TypedValueCreate.CreateEmptyTypedValue(to);
            }
        }
    }
}
