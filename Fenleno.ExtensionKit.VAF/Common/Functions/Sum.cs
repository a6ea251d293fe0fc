/*
 * Aggregates values of one property type and converts the result to the target type. Numeric types
 * are added. Single-select and multi-select lookups are merged into a set of distinct item ids
 * instead. Null or empty input returns a typed null of the target type, and any other source type
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public class Sum : Function
    {

        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            if (values == null || !values.Any())
            {
                var tv = new TypedValue();
                tv.SetValueToNULL(toDataType);
                return tv;
            }
            
            switch (fromDataType)
            {
                case MFDataType.MFDatatypeInteger:
                {
                    // The nullable Sum skips nulls, so 2, null and 5 give 7. If every value is
                    // null the sum is 0, so GetValueOrDefault always receives a value.
                    return NetTypeToTypedValue.ConvertTo(values.Select(v => v.ToInt()).Sum().GetValueOrDefault(), toDataType, vault, toValueList);
                }
                case MFDataType.MFDatatypeInteger64:
                {
                    return NetTypeToTypedValue.ConvertTo(values.Select(v => v.ToLong()).Sum().GetValueOrDefault(), toDataType, vault, toValueList);
                }
                case MFDataType.MFDatatypeFloating:
                {
                    // Floating values are read and summed as doubles, unlike Multiply, which uses
                    // floats.
                    return NetTypeToTypedValue.ConvertTo(values.Select(v => v.ToDouble()).ToList().Sum().GetValueOrDefault(), toDataType, vault, toValueList);
                }

                case MFDataType.MFDatatypeLookup:
                {
                    // Lookups are not added arithmetically. Their distinct item ids are collected,
                    // so items 5, 5 and 7 yield the set {5, 7}.
                    var result = new HashSet<int>(values.Select(v => v.GetValueAsLookup().Item).ToArray());

                    return NetTypeToTypedValue.ConvertTo(result, toDataType, vault, toValueList);
                }
                
                case MFDataType.MFDatatypeMultiSelectLookup:
                {
                    var result = new HashSet<int>();

                    // Every selected lookup of every value is flattened before duplicates are
                    // removed, so the values {1, 2} and {2, 3} give {1, 2, 3}.
                    IEnumerable<int> ids = values.SelectMany(v => v.GetValueAsLookups().Cast<Lookup>()).Select(i => i.Item);

                    foreach (var id in ids ?? new int[0])
                    {
                        result.Add(id);
                    }

                    return NetTypeToTypedValue.ConvertTo(result, toDataType, vault, toValueList);
                }

                default:
                    // The message reports the first value's DataType, which can differ from
                    // fromDataType.
                    throw new Exception($"Sum function is not supported for properties of type {values.First().DataType}.");
            }
        }
    }
}
