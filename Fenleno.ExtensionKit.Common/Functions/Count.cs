using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions
{
    /// <summary>
    /// Built-in function that counts the number of possible values, assuming the input is a multi-value lookup or manually entered value list.
    /// Note that a function should not know anything about the metadata structure, so once converted to .NET objects we can lose track of which values are universal.
    /// </summary>
    public class Count : Function
    {
        public override TypedValue Calculate(IEnumerable<TypedValue> values
            , MFDataType fromDataType
            , MFDataType toDataType
            , int toValueList
            , Vault vault)
        {
            // Materialised once so the input enumeration is not consumed twice by Any and the
            // counting below.
            var valuesList = values?.ToList() ?? new List<TypedValue>();

            // No input gives a NULL of the target type rather than a count of zero.
            if (!valuesList.Any())
            {
                var nullProperty = new TypedValueClass();
                nullProperty.SetValueToNULL(toDataType);
                return nullProperty;
            }

            int result;
            switch (fromDataType)
            {
                case MFDataType.MFDatatypeLookup:
                    // Distinct item IDs are counted, so two properties pointing at the same item
                    // count once.
                    result = new HashSet<int>(valuesList.Select(v => v.GetValueAsLookup().Item)).Count;
                    break;

                case MFDataType.MFDatatypeMultiSelectLookup:
                    var set = new HashSet<int>();
                    // Lookups from all properties are flattened before de-duplication, so [1,2]
                    // and [2,3] give 3.
                    var x = valuesList.SelectMany(v => v.GetValueAsLookups().Cast<MFilesAPI.Lookup>())?.Select(i => i.Item) ??
                            new int[] { };
                    foreach (var item in x)
                        set.Add(item);
                    result = set.Count;
                    break;

                // Other types don't give us anything useful, we just count the number of properties.
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeInteger:
                case MFDataType.MFDatatypeFloating:
                case MFDataType.MFDatatypeDate:
                case MFDataType.MFDatatypeTime:
                case MFDataType.MFDatatypeTimestamp:
                case MFDataType.MFDatatypeBoolean:
                case MFDataType.MFDatatypeInteger64:
                case MFDataType.MFDatatypeFILETIME:
                case MFDataType.MFDatatypeMultiLineText:
                case MFDataType.MFDatatypeACL:
                    // Plain values are counted as properties without de-duplication, so two equal
                    // texts give 2.
                    result = (values ?? new TypedValue[] { }).Count();
                    break;

                default:
                    // The message reports the first value's own data type, which may differ from
                    // fromDataType.
                    throw new Exception($"Count function is not supported for properties of type {valuesList.First().DataType}.");
            }

            // The count is converted to the destination type and value list, so the target can be
            // text, number or lookup.
            return ConvertFromNetType.ConvertTo(result, toDataType, vault, toValueList);
        }
    }
}
