/*
 * Applies a date shift chosen when the object is built to a set of property values. Calculate
 * drops null entries, checks that the source type is a date or timestamp, and pairs the first date
 * entry with the first integer entry. It then converts the shifted date to the target type. An
 * empty input returns the NULL value before the type check, so an unsupported source type throws
 * only when values are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions
{
    /// <summary>Shifts the first date or timestamp value by the first integer value; no date gives an empty value.</summary>
    public class DateAdd : Function
    {
        private readonly Func<DateTime, int, DateTime> _add;

        public DateAdd(Func<DateTime, int, DateTime> add) { _add = add; }

        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            var result = new TypedValue();
            result.SetValueToNULL(toDataType);
            var list = values?.Where(v => v != null).ToList() ?? new List<TypedValue>();
            if (!list.Any())
                return result;
            if (fromDataType != MFDataType.MFDatatypeDate && fromDataType != MFDataType.MFDatatypeTimestamp)
                throw new Exception($"DateAdd function is not supported for properties of type {fromDataType}.");
            var date = list.FirstOrDefault(v => v.DataType == MFDataType.MFDatatypeDate || v.DataType == MFDataType.MFDatatypeTimestamp)?.ToDateTime();
            // A missing integer entry gives a count of 0, so the shift receives zero rather than
            // failing.
            var count = list.FirstOrDefault(v => v.DataType == MFDataType.MFDatatypeInteger || v.DataType == MFDataType.MFDatatypeInteger64)?.ToInt() ?? 0;
            return date.HasValue ? _add(date.Value, count).ConvertTo(toDataType) : result;
        }
    }
}
