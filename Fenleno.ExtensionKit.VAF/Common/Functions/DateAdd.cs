/*
 * Shifts a date or timestamp by an integer offset whose unit each subclass sets in Add, and
 * returns the shifted date converted to the target type.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
  public abstract class DateAdd : Function
  {
    public override TypedValue Calculate(
      IEnumerable<TypedValue> values,
      MFDataType fromDataType,
      MFDataType toDataType,
      int toValueList,
      Vault vault)
    {
      TypedValue result = new TypedValueClass();
      // This NULL result is returned when the input is empty or when Add yields null.
      result.SetValueToNULL(toDataType);
      if (values == null || !((IEnumerable<TypedValue>) values).Any<TypedValue>())
        return result;
      // This check runs after the empty check, so empty input of any type returns NULL instead of
      // throwing.
      if (fromDataType != MFDataType.MFDatatypeDate && fromDataType != MFDataType.MFDatatypeTimestamp)
        throw new Exception(string.Format("DateAdd function is not supported for properties of type {0}.", (object) fromDataType));
      // SingleOrDefault throws when two inputs are dates or two are integers; with no integer
      // input the offset falls back to 0.
      DateTime? dateTime1 = ((IEnumerable<TypedValue>) values).SingleOrDefault<TypedValue>((Func<TypedValue, bool>) (v => v.DataType == MFDataType.MFDatatypeDate || v.DataType == MFDataType.MFDatatypeTimestamp))?.ToDateTime();
      int? nullable = ((IEnumerable<TypedValue>) values).SingleOrDefault<TypedValue>((Func<TypedValue, bool>) (v => v.DataType == MFDataType.MFDatatypeInteger || v.DataType == MFDataType.MFDatatypeInteger64))?.ToInt();
      DateTime? dateTime2 = this.Add(dateTime1, nullable.GetValueOrDefault());
      if (dateTime2.HasValue)
        result = dateTime2.Value.ConvertTo(toDataType);
      return result;
    }

    public abstract DateTime? Add(DateTime? dt, int value);
  }
}
