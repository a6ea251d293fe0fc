/*
 * Configures one text function input, taken from a text or multi-line text property of the object
 * or from a constant string used as is. Unlike the numeric and date parameters, the constant is
 * not parsed and no thread culture is set.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class TextFunctionParameter : FunctionParameter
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
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText },
            AllowEmpty = true)]
        [JsonConfEditor(Label = "Property", Hidden = false, HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public sealed override MFIdentifier Property
        {
            get { return _property; }
            set { _property = value; }
        }

        [DataMember(Name = "Constant", Order = 2)]
        [JsonConfEditor(Label = "Constant", Hidden = true, ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public override string Constant
        {
            get { return _constant; }
            set { _constant = value; }
        }

        /// <summary>
        /// Type of the NULL that GetParameterValue substitutes when the object has no value for the
        /// configured property. Constants are typed as single-line Text instead.
        /// </summary>
        protected override MFDataType DataType => MFDataType.MFDatatypeMultiLineText;

        protected override TypedValue ConstantToTypedValue()
        {
            var v = new TypedValueClass();
            // Constant is stored verbatim, so whitespace-only text stays text rather than becoming
            // NULL as it would in the numeric and date parameters.
            v.SetValue(MFDataType.MFDatatypeText, Constant);
            return v;
        }
    }
}
