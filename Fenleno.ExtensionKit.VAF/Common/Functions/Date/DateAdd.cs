using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Date
{
    /// <summary>
    /// The date add function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Function" />
    public abstract class DateAdd : Function
    {
        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="value">The value.</param>
        /// <returns>The result as nullable DateTime.</returns>
        public abstract DateTime? Add(DateTime? dt, int value);

        /// <summary>
        /// Calculates the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="fromDataType">Type of from data.</param>
        /// <param name="toDataType">To type of data.</param>
        /// <param name="toValueList">To value list.</param>
        /// <param name="vault">The vault.</param>
        /// <returns>The shifted date converted to the target data type.</returns>
        /// <exception cref="Exception"></exception>
        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            // The result starts as a typed null of the target type, so empty or dateless input
            // returns an empty property and not an error.
            var result = new TypedValue();
            result.SetValueToNULL(toDataType);

            // A null sequence is treated as empty, so it returns the typed null rather than
            // throwing.
            var list = values?.ToList() ?? new List<TypedValue>();
            var valHasValue = list.Any();
            if (valHasValue)
            {
                DateTime? dt;
                if (fromDataType == MFDataType.MFDatatypeDate || fromDataType == MFDataType.MFDatatypeTimestamp)
                {
                    // The first date or timestamp value is the base; null entries are skipped by
                    // the null-conditional checks.
                    var dtValue = list.FirstOrDefault(v => v?.DataType == MFDataType.MFDatatypeDate || v?.DataType == MFDataType.MFDatatypeTimestamp);
                    dt = dtValue?.ToDateTime();
                    // The first integer value is the number of units to shift; if there is none,
                    // the count is 0 and the date stays as it is.
                    var countValue = list.FirstOrDefault(v => v?.DataType == MFDataType.MFDatatypeInteger || v?.DataType == MFDataType.MFDatatypeInteger64);
                    var count = countValue?.ToInt();
                    dt = Add(dt, count.GetValueOrDefault());
                    // If no date value was found, Add gets null and the null result is kept.
                    if (dt.HasValue)
                    {
                        result = dt.Value.ConvertTo(toDataType);
                    }
                }
                else
                {
                    // Only date and timestamp sources are supported; this runs only when values
                    // are present, so empty input of any type still returns null.
                    throw new Exception($"DateAdd function is not supported for properties of type {fromDataType}.");
                }
            }
            return result;
        }
    }
}
