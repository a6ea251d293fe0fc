/*
 * Counts the values of a property and returns the count as a typed value of the requested target
 * type. Null or empty input yields a NULL of the target type. Lookups count distinct item IDs, the
 * listed scalar types count every value, and any other source type throws.
 */
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    /// <summary>
    /// Returns the Count of property items
    /// </summary>
    public class Count : Function
    {
        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            // A null sequence is treated as empty, so it takes the NULL branch below.
            var tvs = values?.ToList() ?? new List<TypedValue>();

            if (!tvs.Any())
            {
                var result = new TypedValue();
                result.SetValueToNULL(toDataType);
                return result;
            }

            int count;

            switch (fromDataType)
            {
                case MFDataType.MFDatatypeLookup:
                    // Duplicates collapse: values pointing at items 5, 5 and 7 give a count of 2.
                    count = new HashSet<int>(tvs.Select(v => v.GetValueAsLookup().Item) ?? new int[] { }).Count;
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    var multiSelectLookupIDs = new HashSet<int>();
                    // IDs are flattened across all values before deduplication, so selections
                    // {1,2} and {2,3} give 3.
                    foreach (var id in tvs.SelectMany(v => v.GetValueAsLookups().Cast<Lookup>())?.Select(i => i.Item) ?? new int[] { })
                    {
                        multiSelectLookupIDs.Add(id);
                    }

                    count = multiSelectLookupIDs.Count;
                    break;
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
                    // Scalar values are not deduplicated, so three equal texts count as 3.
                    count = values?.Count() ?? tvs.Count();
                    break;
                default:
                    // The message reports the data type of the first value, which may differ from
                    // fromDataType.
                    throw new Exception(string.Format("Count function is not supported for properties of type {0}.", tvs.First().DataType));
            }

            // Convert and return the result
            return count.ConvertTo(toDataType, vault, toValueList);
        }
    }
}
