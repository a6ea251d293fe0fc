/*
 * Turns typed values into text pieces, applies each subclass's Modify to every piece, and joins
 * the pieces with the separator before converting to the target type. ToText decides how each
 * source type becomes text, while Calculate handles empty input and the final conversion.
 */
using MFilesAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public abstract class TextFunction : Function
    {
      /// <summary>
      /// The separator both joins the pieces and is passed as itemsSeparator to ConvertTo.
      /// </summary>
      private string _separator;

      public abstract string Modify(string input);

      public TextFunction(string separator) => this._separator = separator;

      public override TypedValue Calculate(
        IEnumerable<TypedValue> values,
        MFDataType fromDataType,
        MFDataType toDataType,
        int tovalueList,
        Vault vault)
      {
        // Null or empty input returns NULL of the target type without calling Modify.
        if (values == null || !((IEnumerable<TypedValue>) values).Any<TypedValue>())
        {
          TypedValue typedValue = new TypedValueClass();
          typedValue.SetValueToNULL(toDataType);
          return typedValue;
        }
        // For example, texts "a" and "b" with an unchanged Modify and separator ", " join into "a,
        // b".
        string[] array = TextFunction.ToText(values, fromDataType).Select<string, string>((Func<string, string>) (i => this.Modify(i))).ToArray<string>();
        return string.Join(this._separator, array).ConvertTo(toDataType, vault, tovalueList, itemsSeparator: this._separator);
      }

      private static IEnumerable<string> ToText(
        IEnumerable<TypedValue> values,
        MFDataType fromDataType)
      {
        // Unlisted types give no pieces, so the join produces an empty string.
        switch (fromDataType)
        {
          case MFDataType.MFDatatypeText:
          case MFDataType.MFDatatypeInteger:
          case MFDataType.MFDatatypeFloating:
          case MFDataType.MFDatatypeDate:
          case MFDataType.MFDatatypeTime:
          case MFDataType.MFDatatypeTimestamp:
          case MFDataType.MFDatatypeBoolean:
          case MFDataType.MFDatatypeLookup:
          case MFDataType.MFDatatypeInteger64:
          case MFDataType.MFDatatypeMultiLineText:
          case MFDataType.MFDatatypeACL:
            return values.Select<TypedValue, string>((Func<TypedValue, string>) (v => v.ToText()));
          case MFDataType.MFDatatypeMultiSelectLookup:
            // Multi-select lookups are flattened to their display values and duplicates are
            // dropped; HashSet enumeration order is not guaranteed, so the joined order may vary.
            HashSet<string> stringSet1 = new HashSet<string>();
            foreach (string str in values.SelectMany<TypedValue, Lookup>((Func<TypedValue, IEnumerable<Lookup>>) (v => ((IEnumerable) v.GetValueAsLookups()).Cast<Lookup>()))?.Select<Lookup, string>((Func<Lookup, string>) (i => i.DisplayValue)) ?? (IEnumerable<string>) new string[0])
              stringSet1.Add(str);
            return (IEnumerable<string>) stringSet1;
          default:
            return (IEnumerable<string>) new string[0];
        }
      }
    }
}
