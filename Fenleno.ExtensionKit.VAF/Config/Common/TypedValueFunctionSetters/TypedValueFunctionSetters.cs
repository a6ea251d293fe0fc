/*
 * Configuration parameters that each resolve to an M-Files TypedValue, read either from a constant
 * entered in the editor or from a property of a given object; date parameters can also use the
 * current day or instant. FunctionParameter<T> fixes the shape: a selector of type T picks the
 * source and GetParameterValue reads it. ConstantToTypedValue parses the constant text, and Empty
 * supplies a NULL of the subclass's DataType. Each subclass overrides the selector, Property and
 * Constant with its own backing field, serialized names and editor attributes. Missing object or
 * property values are replaced by that NULL rather than returned as null, and unknown selector
 * values throw.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters
{
    /// <summary>
    /// Adds a value from a constant or a property, and stores its inputs under "ValueType",
    /// "ValueConstant" and "ValueProperty", the keys its editor conditions refer to.
    /// </summary>
    [DataContract]
    public class AdditionValueParameter : FunctionParameter<ParameterType>
    {
        /// <summary>
        /// Starts as Constant, so an instance built in code uses the constant until it is
        /// configured otherwise.
        /// </summary>
        ParameterType type = ParameterType.Constant;

        [DataMember(Order = 3, Name = "ValueType")]
        [JsonConfEditor(Label = "Value type", DefaultValue = ParameterType.Constant)]
        public override ParameterType ParameterType { get => type; set => type = value; }

        string constant;
        /// <summary>
        /// Edited with an integer editor but stored as text, which ConstantToTypedValue parses
        /// back.
        /// </summary>
        [DataMember(Order = 4, Name = "ValueConstant")]
        [JsonConfIntegerEditor(Label = "Value to add", DefaultValue = 0, Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Property' }")]
        public override string Constant { get => constant; set => constant = value; }

        MFIdentifier property;
        /// <summary>
        /// The picker is limited to integer, 64-bit integer and floating properties. The property's
        /// value is returned as it is, without conversion.
        /// </summary>
        [DataMember(Order = 4, Name = "ValueProperty")]
        [MFPropertyDef(Datatypes = new MFDataType[] {MFDataType.MFDatatypeInteger,MFDataType.MFDatatypeInteger64,MFDataType.MFDatatypeFloating}, AllowEmpty = true)]
        [JsonConfEditor(Label = "Value to add", Hidden = true, ShowWhen = ".parent._children{ .key == 'ValueType' && .value == 'Property' }")]
        public sealed override MFIdentifier Property { get => property; set => property = value; }

        /// <summary>
        /// Returns the constant or the object's property value. A null obj, a null result from
        /// GetProperty or a null TypedValue all become Empty(), a Floating NULL.
        /// </summary>
        public override TypedValue GetParameterValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            switch (ParameterType)
            {
                case ParameterType.Constant:
                    {
                        var v = ConstantToTypedValue();
                        if (v == null)
                            v = Empty();

                        return v;
                    }
                case ParameterType.Property:
                    {
                        TypedValue v = null;
                        if (obj != null)
                        {
                            var p = obj.GetProperty(Property);
                            if (p == null)
                                v = null;
                            else
                                v = p.TypedValue;
                        }
                        if (v == null)
                            v = Empty();

                        return v;
                    }
                default:
                    throw new Exception($"Unrecognized parameter type {ParameterType}");
            }
        }

        /// <summary>
        /// Used only by Empty(), so missing values here are Floating NULLs.
        /// </summary>
        protected override MFDataType DataType =>
            MFDataType.MFDatatypeFloating;

        /// <summary>
        /// Accepts whole numbers only: "7" gives Integer 7, while "2.5", blank or null give an
        /// Integer-typed NULL, whose type differs from Empty()'s Floating NULL.
        /// </summary>
        protected override TypedValue ConstantToTypedValue()
        {
            // TryParse overloads without a format provider use the current thread culture, so this
            // call decides how group separators and signs in the text are read.
            Constants.Culture.SetThreadCultureToUserCulture();

            var tv = new TypedValue();
            if (string.IsNullOrWhiteSpace(Constant) == false)
            {
                if (int.TryParse(Constant, out var integer))
                {
                    tv.SetValue(MFDataType.MFDatatypeInteger, integer);
                    return tv;
                }
            }

            tv.SetValueToNULL(MFDataType.MFDatatypeInteger);
            return tv;
        }
    }

    /// <summary>
    /// Picks a date from a property, a constant, today or now. The selector field has no
    /// initializer, so an instance built in code starts at the enum's zero value rather than the
    /// editor's Property default.
    /// </summary>
    [DataContract]
    public class DateParameter : FunctionParameter<DateParameterType>
    {
        DateParameterType type;

        [DataMember(Order = 1, Name = "DateType")]
        [JsonConfEditor(Label = "Date type", DefaultValue = DateParameterType.Property)]
        public override DateParameterType ParameterType { get => type; set => type = value; }

        MFIdentifier property;
        [DataMember(Order = 2, Name = "DateProperty")]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeDate, MFDataType.MFDatatypeTimestamp }, AllowEmpty = true)]
        [JsonConfEditor(Label = "Date", Hidden = false, HideWhen = ".parent._children{ .key == 'DateType' && (.value == 'Constant' || .value == 'Now' || .value == 'Today') }")]
        public sealed override MFIdentifier Property { get => property; set => property = value; }

        string constant;
        /// <summary>
        /// Stored as the text produced by the date editor and read back by DateTime.TryParse.
        /// </summary>
        [DataMember(Order = 2, Name = "DateConstant")]
        [JsonConfEditor(TypeEditor = "date", Label = "Date", Hidden = true, ShowWhen = ".parent._children{ .key == 'DateType' && .value == 'Constant' }")]
        public override string Constant { get => constant; set => constant = value; }

        /// <summary>
        /// Property and Constant fall back to Empty(), a Date NULL, when nothing is found. Today
        /// and Now read the machine's local clock, not UTC.
        /// </summary>
        public override TypedValue GetParameterValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            switch (ParameterType)
            {
                case DateParameterType.Property:
                    {
                        TypedValue v = null;
                        if (obj != null)
                        {
                            var p = obj.GetProperty(Property);
                            if (p == null)
                                v = null;
                            else
                                v = p.TypedValue;
                        }
                        if (v == null)
                            v = Empty();

                        return v;
                    }
                case DateParameterType.Constant:
                    {
                        var v = ConstantToTypedValue();
                        if (v == null)
                            v = Empty();

                        return v;
                    }
                case DateParameterType.Today:
                    // DateTime.Today has a zero time part, while Now keeps the current time; both
                    // are set as MFDatatypeDate.
                    return DateToTypedValue(DateTime.Today);
                case DateParameterType.Now:
                    return DateToTypedValue(DateTime.Now);
                default:
                    throw new Exception($"Unrecognized parameter type {ParameterType}");
            }
        }

        protected override MFDataType DataType =>
            MFDataType.MFDatatypeDate;

        /// <summary>
        /// Blank or unparseable text gives a Date NULL, and a parsed value is set as
        /// MFDatatypeDate. Whether a day-first or month-first string parses depends on the thread
        /// culture set just above.
        /// </summary>
        protected override TypedValue ConstantToTypedValue()
        {
            Constants.Culture.SetThreadCultureToUserCulture();

            var tv = new TypedValue();
            if (string.IsNullOrWhiteSpace(Constant) == false)
            {
                if (DateTime.TryParse(Constant, out var date))
                {
                    tv.SetValue(MFDataType.MFDatatypeDate, date);
                    return tv;
                }
            }
            tv.SetValueToNULL(MFDataType.MFDatatypeDate);
            return tv;
        }

        /// <summary>
        /// Wraps a date as MFDatatypeDate, or as a Date NULL when dt has no value.
        /// </summary>
        protected TypedValue DateToTypedValue(DateTime? dt)
        {
            Constants.Culture.SetThreadCultureToUserCulture();

            var tv = new TypedValue();
            if (dt.HasValue) {
                tv.SetValue(MFDataType.MFDatatypeDate, dt.Value);
                return tv;
            }

            tv.SetValueToNULL(MFDataType.MFDatatypeDate);
            return tv;
        }
    }

    /// <summary>
    /// Base contract for the parameters: GetParameterValue is the public way to get a value, while
    /// DataType and ConstantToTypedValue are hooks each subclass fills in. The base Property and
    /// Constant are plain auto-properties; the shown subclasses replace them with backing fields
    /// and their own attributes.
    /// </summary>
    [DataContract]
    public abstract class FunctionParameter<T> : IFunctionParameter
    {
        [DataMember(Order = 1, Name = "ParameterType")]
        public abstract T ParameterType { get; set; }

        [DataMember(Order = 2, Name = "Property")]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(Label = "Property", Hidden = false, HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public virtual MFIdentifier Property { get; set; }

        [DataMember(Order = 2, Name = "Constant")]
        [JsonConfEditor(Label = "Constant", Hidden = true, ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public virtual string Constant { get; set; }

        public abstract TypedValue GetParameterValue(MFiles.VAF.Common.ObjVerEx obj);

        /// <summary>
        /// Builds a new TypedValue set to NULL of the subclass's DataType, so a missing input
        /// yields a typed empty value instead of null.
        /// </summary>
        protected TypedValue Empty()
        {
            var e = new TypedValue();
            e.SetValueToNULL(DataType);
            return e;
        }

        protected abstract MFDataType DataType { get; }

        protected abstract TypedValue ConstantToTypedValue();
    }

    /// <summary>
    /// A numeric parameter using the base serialized names and a floating-point constant. Its
    /// selector field has no initializer, so it starts at the enum's zero value in code, while the
    /// editor defaults it to Property.
    /// </summary>
    [DataContract]
    public class NumericFunctionParameter : FunctionParameter<ParameterType>
    {
        ParameterType type;

        [DataMember(Order = 1, Name = "ParameterType")]
        [JsonConfEditor(Label = "Parameter type", DefaultValue = ParameterType.Property)]
        public override ParameterType ParameterType { get => type; set => type = value; }

        MFIdentifier property;
        [DataMember(Order = 2, Name = "Property")]
        [MFPropertyDef(Datatypes = new MFDataType[] {MFDataType.MFDatatypeInteger,MFDataType.MFDatatypeInteger64,MFDataType.MFDatatypeFloating}, AllowEmpty = true)]
        [JsonConfEditor(Label = "Property", Hidden = false, HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public sealed override MFIdentifier Property { get => property; set => property = value; }

        string constant;
        [DataMember(Order = 2, Name = "Constant")]
        [JsonConfFloatEditor(Label = "Constant", Hidden = true, ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public override string Constant { get => constant; set => constant = value; }
        
        /// <summary>
        /// Uses the same fallback rules as the other subclasses: a missing object, property or
        /// value gives a Floating NULL.
        /// </summary>
        public override TypedValue GetParameterValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            switch (ParameterType)
            {
                case ParameterType.Property:
                    {
                        TypedValue v = null;
                        if (obj != null)
                        {
                            var p = obj.GetProperty(Property);
                            if (p == null)
                                v = null;
                            else
                                v = p.TypedValue;
                        }
                        if (v == null)
                            v = Empty();

                        return v;
                    }
                case ParameterType.Constant:
                    {
                        var v = ConstantToTypedValue();
                        if (v == null)
                            v = Empty();

                        return v;
                    }
                default:
                    throw new Exception($"Unrecognized parameter type {ParameterType}");
            }
        }

        protected override MFDataType DataType =>
            MFDataType.MFDatatypeFloating;

        /// <summary>
        /// A parsed double is stored as Floating, so "3" becomes 3.0. Blank or unparseable text
        /// gives a Floating NULL, the same value Empty() produces.
        /// </summary>
        protected override TypedValue ConstantToTypedValue()
        {
            Constants.Culture.SetThreadCultureToUserCulture();

            var tv = new TypedValue();
            if (string.IsNullOrWhiteSpace(Constant) == false)
            {
                // The decimal separator comes from the thread culture set above: under a culture
                // that uses a comma, "1,5" reads as 1.5, while "1.5" may be read differently.
                if (double.TryParse(Constant, out var d))
                {
                    tv.SetValue(MFDataType.MFDatatypeFloating, d);
                    return tv;
                }
            }

            tv.SetValueToNULL(MFDataType.MFDatatypeFloating);
            return tv;
        }
    }
}
