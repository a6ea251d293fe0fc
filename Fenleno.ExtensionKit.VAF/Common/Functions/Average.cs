/*
 * Computes the mean of integer, large integer or floating values, each read through a nullable
 * conversion, and passes the double result to ConvertTo with the target type, vault and value
 * list; any other source type throws.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
  /// <summary>
  /// Averages numeric inputs, converting the mean to the target type.
  /// </summary>
  public class Average : Function
  {
    public override TypedValue Calculate(
      IEnumerable<TypedValue> values,
      MFDataType fromDataType,
      MFDataType toDataType,
      int toValueList,
      Vault vault)
    {
      // Only a null or empty sequence gives a typed NULL here; a sequence whose entries are all
      // empty still reaches the switch and yields 0.
      if (values == null || !((IEnumerable<TypedValue>) values).Any<TypedValue>())
      {
        TypedValue typedValue = new TypedValueClass();
        typedValue.SetValueToNULL(toDataType);
        return typedValue;
      }
      switch (fromDataType)
      {
        case MFDataType.MFDatatypeInteger:
          // Nullable Average skips null entries, so {2, null, 4} averages to 3; all null gives 0
          // via GetValueOrDefault.
          double? nullable1 = ((IEnumerable<TypedValue>) values).Select<TypedValue, int?>((Func<TypedValue, int?>) (v => v.ToInt())).Average();
          return nullable1.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
        case MFDataType.MFDatatypeInteger64:
          // The 64-bit mean is also a double, so {1, 2} gives 1.5 before conversion.
          double? nullable2 = ((IEnumerable<TypedValue>) values).Select<TypedValue, long?>((Func<TypedValue, long?>) (v => v.ToLong())).Average();
          return nullable2.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
        case MFDataType.MFDatatypeFloating:
          // For floats the mean is computed in double precision.
          double? nullable4 = ((IEnumerable<TypedValue>) values).Select<TypedValue, double?>((Func<TypedValue, double?>) (v => v.IsNULL() ? (double?) null : Convert.ToDouble(v.Value))).Average();
          return nullable4.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
        // Text, date, lookup and other types land here, and the message names fromDataType.
        default:
          throw new Exception(string.Format("Average function is not supported for properties of type {0}.", (object) fromDataType));
      }
    }
  }
}
