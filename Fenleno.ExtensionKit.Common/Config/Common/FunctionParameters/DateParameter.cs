/*
 * Resolves a configured date argument into an M-Files TypedValue for a given object version. The
 * date comes from one of three places: a date or timestamp property, a constant string that is
 * parsed, or the clock as today or now. GetParameterValue switches on ParameterType and sends the
 * request to the property lookup, ConstantToTypedValue or DateToTypedValue, and falls back to the
 * base Empty() for a NULL date. The configuration members override the base ones to rename their
 * serialized keys and to limit the property picker to date-like types.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// The serialized keys DateType, DateProperty and DateConstant replace the base names, and the
    /// editor HideWhen and ShowWhen expressions test the DateType key, so renaming that key means
    /// editing those expressions too.
    /// </summary>
    [DataContract]
    public class DateParameter : FunctionParameter<DateParameterType>
    {
        #region Configuration

        /// <summary>
        /// Type of date parameter.
        /// </summary>
        [DataMember(Order = 1, Name = "DateType")]
        [JsonConfEditor(
            Label = "Date type",
            DefaultValue = DateParameterType.Property
            )]
        public override DateParameterType ParameterType { get; set; }

        /// <summary>
        /// Property to get parameter value from.
        /// </summary>
        [DataMember(Order = 2, Name = "DateProperty")]
        [MFPropertyDef(
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeDate, MFDataType.MFDatatypeTimestamp },
            AllowEmpty = true
        )]
        [JsonConfEditor(
            Label = "Date",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'DateType' && (.value == 'Constant' || .value == 'Now' || .value == 'Today') }")]
        public sealed override MFIdentifier Property { get; set; }

        /// <summary>
        /// Constant date parameter value.
        /// </summary>
        [DataMember(Order = 2, Name = "DateConstant")]
        [JsonConfEditor(
            TypeEditor = "date",
            Label = "Date",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'DateType' && .value == 'Constant' }")]
        public override string Constant { get; set; }

        #endregion Configuration

        #region Functionality

        public override TypedValue GetParameterValue(ObjVerEx obj)
        {
            switch (ParameterType)
            {
                case DateParameterType.Property:
                    // A null object, or a property the object does not have, yields a NULL Date
                    // value instead of an exception.
                    return obj?.GetProperty(Property)?.TypedValue ?? Empty();
                case DateParameterType.Constant:
                    return ConstantToTypedValue() ?? Empty();
                case DateParameterType.Today:
                    return DateToTypedValue(DateTime.Today);
                case DateParameterType.Now:
                    return DateToTypedValue(DateTime.Now);

                default:
                    // Reached by any ParameterType value outside the four cases handled above.
                    throw new Exception($"Unrecognized parameter type {ParameterType}");
            }
        }

        protected override MFDataType DataType => MFDataType.MFDatatypeDate;

        protected override TypedValue ConstantToTypedValue()
        {
            // This runs before the parse because DateTime.TryParse reads the current thread
            // culture; for example '03/04/2024' is 3 April in a day-first culture and 4 March in a
            // month-first one.
            Culture.SetThreadCultureToUserCulture();

            var typedValue = new TypedValueClass();

            if (!string.IsNullOrWhiteSpace(Constant)
                && DateTime.TryParse(Constant, out var dt))
            {
                typedValue.SetValue(MFDataType.MFDatatypeDate, dt);
            }
            else
            {
                // Blank or unparsable text gives a NULL Date value rather than an error.
                typedValue.SetValueToNULL(MFDataType.MFDatatypeDate);
            }

            return typedValue;
        }

        protected TypedValue DateToTypedValue(DateTime? dt)
        {
            Culture.SetThreadCultureToUserCulture();

            var typedValue = new TypedValueClass();

            // A null argument gives a NULL Date; otherwise the DateTime, including its time part,
            // is passed to SetValue as a Date value.
            if (dt.HasValue)
            {
                typedValue.SetValue(MFDataType.MFDatatypeDate, dt.Value);
            }
            else
            {
                typedValue.SetValueToNULL(MFDataType.MFDatatypeDate);
            }

            return typedValue;
        }

        #endregion Functionality
    }
}
