/*
 * Resolves a numeric function argument either from an integer, 64-bit integer or floating-point
 * property of an object version, or from a constant string parsed as a double. IsValid checks the
 * configuration before use, and GetParameterValue switches on ParameterType to fetch the value.
 * Missing or unparsable input becomes a NULL Floating value through Empty() or
 * ConstantToTypedValue.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public class NumericFunctionParameter : FunctionParameter<ParameterType>
    {
        #region Configuration

        /// <summary>
        /// Type of parameter.
        /// </summary>
        [DataMember(Order = 1, Name = "ParameterType")]
        [JsonConfEditor(
            Label = "Parameter type",
            DefaultValue = ParameterType.Property,
            HelpText = "Type of parameter."
            )]
        public override ParameterType ParameterType { get; set; }

        /// <summary>
        /// Property to get parameter value from.
        /// </summary>
        [DataMember(Order = 2, Name = "Property")]
        [MFPropertyDef(
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64, MFDataType.MFDatatypeFloating },
            AllowEmpty = true
        )]
        [JsonConfEditor(
            Label = "Property",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }",
            HelpText = "Property to get parameter value from.")]
        public sealed override MFIdentifier Property { get; set; }

        /// <summary>
        /// Constant numeric parameter value.
        /// </summary>
        [DataMember(Order = 2, Name = "Constant")]
        [JsonConfFloatEditor(
            Label = "Constant",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }",
            HelpText = "Constant parameter value.")]
        public override string Constant { get; set; }

        #endregion Configuration

        #region Functionality

        public virtual bool IsValid()
        {
            switch (ParameterType)
            {
                case ParameterType.Property:
                    // A null identifier counts as invalid rather than throwing.
                    return Property?.IsIDAvailable == true;

                case ParameterType.Constant:
                    // Null, blank or non-numeric text fails TryParse, so 'abc' or an empty
                    // Constant makes the parameter invalid; the parsed number itself is discarded.
                    return double.TryParse(Constant, out var d);

                default:
                    // Any other enum value is invalid here, matching the exception
                    // GetParameterValue throws for it.
                    return false;
            }
        }

        public override TypedValue GetParameterValue(ObjVerEx obj)
        {
            switch (ParameterType)
            {
                case ParameterType.Property:
                    // The property's own TypedValue is returned unchanged, so an integer property
                    // yields an integer value; only the empty and constant paths use Floating.
                    return obj?.GetProperty(Property)?.TypedValue ?? Empty();
                case ParameterType.Constant:
                    return ConstantToTypedValue() ?? Empty();

                default:
                    throw new Exception($"Unrecognized parameter type {ParameterType}");
            }
        }

        protected override MFDataType DataType => MFDataType.MFDatatypeFloating;

        protected override TypedValue ConstantToTypedValue()
        {
            // This is set before parsing because double.TryParse follows the thread culture: '1,5'
            // reads as 1.5 in a comma-decimal culture but as 15 where the comma groups thousands.
            Culture.SetThreadCultureToUserCulture();

            var typedValue = new TypedValueClass();

            if (!string.IsNullOrWhiteSpace(Constant)
                && double.TryParse(Constant, out var value))
            {
                // A constant such as '12.5' is stored as Floating 12.5, and integer text like '7'
                // also becomes Floating 7.
                typedValue.SetValue(MFDataType.MFDatatypeFloating, value);
            }
            else
            {
                typedValue.SetValueToNULL(MFDataType.MFDatatypeFloating);
            }

            return typedValue;
        }

        #endregion Functionality
    }
}
