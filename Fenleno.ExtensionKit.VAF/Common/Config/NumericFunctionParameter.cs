/*
 * Configures one numeric function input. It is taken either from an integer, 64-bit integer or
 * floating property of the object, or from a constant entered in a float editor and parsed as a
 * double. Missing, blank or unparseable values all end up as a floating NULL.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class NumericFunctionParameter : FunctionParameter
    {
        private ParameterType _parameterType;
        private MFIdentifier _property;
        private string _constant;

        [DataMember(Name = "ParameterType", Order = 1)]
        [JsonConfEditor(Label = "Parameter type", DefaultValue = ParameterType.Property)]
        public override ParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        [DataMember(Name = "Property", Order = 2)]
        [MFPropertyDef(
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64, MFDataType.MFDatatypeFloating },
            AllowEmpty = true)]
        [JsonConfEditor(Label = "Property", Hidden = false, HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public sealed override MFIdentifier Property
        {
            get { return _property; }
            set { _property = value; }
        }

        [DataMember(Name = "Constant", Order = 2)]
        [JsonConfFloatEditor(Label = "Constant", Hidden = true, ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public override string Constant
        {
            get { return _constant; }
            set { _constant = value; }
        }

        /// <summary>
        /// Floating is the NULL type used when the configured property is absent, the same type
        /// that parsed constants get.
        /// </summary>
        protected override MFDataType DataType => MFDataType.MFDatatypeFloating;

        protected override TypedValue ConstantToTypedValue()
        {
            // double.TryParse below uses the thread culture set here.
            Fenleno.VAF.Helpers.Culture.SetThreadCultureToUserCulture();
            var v = new TypedValueClass();
            // Null, empty or whitespace-only constants give a floating NULL, as does text that
            // does not parse.
            if (!string.IsNullOrWhiteSpace(Constant))
            {
                // Default double parsing allows a decimal separator and thousands separators of
                // the current culture. Where the comma is the decimal separator, "1,5" gives 1.5;
                // where it groups thousands, the same text gives 15.
                if (double.TryParse(Constant, out double d))
                    v.SetValue(MFDataType.MFDatatypeFloating, d);
                else
                    v.SetValueToNULL(MFDataType.MFDatatypeFloating);
            }
            else
                v.SetValueToNULL(MFDataType.MFDatatypeFloating);

            return v;
        }
    }
}
