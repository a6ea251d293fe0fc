/*
 * Takes the last element of a value sequence ordered through the OrderedFunction base with the
 * given property, and converts it to the target type. Each source data type has its own way of
 * extracting the value. A null or empty input yields NULL of the target type.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
  public class Max : OrderedFunction
  {
    public Max(Vault vault, MFIdentifier orderByProperty)
      : base(vault, orderByProperty)
    {
    }

    /// <summary>
    /// Values arrive as an IOrderedEnumerable, so Last gives the element ranked highest by that
    /// ordering.
    /// </summary>
    public override TypedValue Calculate(
      IOrderedEnumerable<TypedValue> values,
      MFDataType fromDataType,
      MFDataType toDataType,
      int toValueList,
      Vault vault)
    {
      TypedValue typedValue = new TypedValueClass();
      // The result stays NULL for a null date or an empty lookup, and it is returned as is for
      // empty input.
      typedValue.SetValueToNULL(toDataType);
      if (values == null || !((IEnumerable<TypedValue>) values).Any<TypedValue>())
        return typedValue;
      int? nullable;
      switch (fromDataType)
      {
        case MFDataType.MFDatatypeInteger:
          // A null number here and in the two cases below becomes 0 through GetValueOrDefault,
          // unlike dates and lookups, which stay NULL.
          nullable = ((IEnumerable<TypedValue>) values).Last<TypedValue>().ToInt();
          typedValue = nullable.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
          break;
        case MFDataType.MFDatatypeInteger64:
          long? nullable1 = ((IEnumerable<TypedValue>) values).Last<TypedValue>().ToLong();
          typedValue = nullable1.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
          break;
        case MFDataType.MFDatatypeFloating:
          float? nullable2 = ((IEnumerable<TypedValue>) values).Last<TypedValue>().ToFloat();
          typedValue = nullable2.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
          break;
        case MFDataType.MFDatatypeDate:
        case MFDataType.MFDatatypeTime:
        case MFDataType.MFDatatypeTimestamp:
          DateTime? dateTime = ((IEnumerable<TypedValue>) values).Last<TypedValue>().ToDateTime();
          if (dateTime.HasValue)
            typedValue = dateTime.Value.ConvertTo(toDataType);
          break;
        case MFDataType.MFDatatypeText:
        case MFDataType.MFDatatypeMultiLineText:
          string s = ((IEnumerable<TypedValue>) values).Last<TypedValue>().ToText();
          // Null text becomes empty text before the conversion.
          if (s == null)
            s = string.Empty;
          typedValue = s.ConvertTo(toDataType);
          break;
        case MFDataType.MFDatatypeLookup:
        case MFDataType.MFDatatypeMultiSelectLookup:
          // Only the first lookup's item id of the last value is used, so any further selections
          // of a multi-select value are dropped.
          IEnumerable<Lookup> enumerable = ((IEnumerable) ((IEnumerable<TypedValue>) values).Last<TypedValue>().GetValueAsLookups())?.Cast<Lookup>();
          if (enumerable != null && enumerable.Any<Lookup>())
            nullable = new int?(enumerable.Select<Lookup, int>((Func<Lookup, int>) (l => l.Item)).First<int>());
          else
            nullable = new int?();
          if (nullable.HasValue)
            typedValue = nullable.Value.ConvertTo(toDataType, vault, toValueList);
          break;
        default:
          // The message reports the first value's data type, not fromDataType.
          throw new Exception(string.Format("Max function is not supported for properties of type {0}.", (object) ((IEnumerable<TypedValue>) values).First<TypedValue>().DataType));
      }
      return typedValue;
    }
  }
}
