/*
 * Multiplies all values of one numeric property type together and converts the product to the
 * target type. Null or empty input returns a typed null of the target type. Integer, 64-bit
 * integer and floating values each use their own accumulator, and any other source type throws.
 */
using System;
using System.Collections;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public class Multiply : Function
    {

        public override TypedValue Calculate(System.Collections.Generic.IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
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
                    // Starting at 1 and mapping null values to 1 keeps empty entries from changing
                    // the product, so the values 3, null and 4 give 12.
                    var result = 1;
                    foreach (var value in values.Select(v => v.ToInt() ?? 1))
                    {
                        result *= value;
                    }

                    return NetTypeToTypedValue.ConvertTo(result, toDataType, vault, toValueList);
                }
                
                case MFDataType.MFDatatypeInteger64:
                {
                    long result = 1;
                    foreach (var value in values.Select(v => v.ToLong() ?? 1))
                    {
                        result *= value;
                    }

                    return NetTypeToTypedValue.ConvertTo(result, toDataType, vault, toValueList);
                }

                case MFDataType.MFDatatypeFloating:
                {
                    // The product is held as a single-precision float, so digits beyond float
                    // precision are lost before the conversion.
                    var result = 1.0f;
                    foreach (var value in values.Select(v => v.ToFloat() ?? 1))
                    {
                        result *= value;
                    }

                    return NetTypeToTypedValue.ConvertTo(result, toDataType, vault, toValueList);
                }



                default:
                    // The message reports the first value's DataType, not fromDataType.
                    throw new Exception($"Multiply function is not supported for properties of type {values.First().DataType}.");
            }
        }
    }
}
