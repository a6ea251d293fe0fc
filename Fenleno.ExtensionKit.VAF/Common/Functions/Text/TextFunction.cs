/*
 * Base for functions that turn a list of typed values into one value of another type by changing
 * the text of each item. Calculate drives the flow. ToText picks how each source data type becomes
 * strings, and the subclass's Modify changes each string. The results are joined with the
 * separator, trimmed and handed to ConvertTo together with the target type, value list and
 * separator.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Text
{
    public abstract class TextFunction : Function
    {
        /// <summary>
        /// Used both to join the modified items and as the item separator when the joined text is
        /// converted.
        /// </summary>
        private readonly string separator;

        public abstract string Modify(string input);

        protected TextFunction(string separator)
        {
            this.separator = separator;
        }

        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            // Null or empty input gives a NULL value of the target data type without calling
            // Modify.
            if (values == null)
            {
                var typedValue = new TypedValueClass();
                typedValue.SetValueToNULL(toDataType);
                return typedValue;
            }
            var valuesList = values?.ToList() ?? new List<TypedValue>();
            if (!valuesList.Any())
            {
                var typedValue = new TypedValueClass();
                typedValue.SetValueToNULL(toDataType);
                return typedValue;
            }

            // For example, text values "Ab" and "Cd" with ToUpper and ", " become "AB, CD" before
            // trimming and conversion.
            var result = ToText(valuesList, fromDataType).Select(v => Modify(v)).ToArray();

            return string.Join(separator, result).Trim().ConvertTo(toDataType, vault, valueListID: toValueList, itemsSeparator: separator);
        }
        private static IEnumerable<string> ToText(IEnumerable<TypedValue> values, MFDataType fromDataType)
        {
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
                    return values.Select(v => v.ToText());
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Display values go into a set, so a value repeated across the lookups appears
                    // only once.
                    var result = new HashSet<string>();
                    var lookups = values.SelectMany(v => v.GetValueAsLookups().Cast<Lookup>());
                    if (lookups == null)
                        return result;

                    foreach (var item in lookups.Select(i => i.DisplayValue))
                    {
                        result.Add(item);
                    }
                    return result;
                case MFDataType.MFDatatypeUninitialized:
                // Uninitialized and unlisted types give no strings, so the joined text is empty.
                default:
                    return new string[0];
            }
        }
    }
}
