/*
 * Describes one text input for a function: either the value of a text or multi-line text property
 * on the object, or a constant typed in the configuration. ParameterType decides which one, and
 * the configuration editor shows only the matching Property or Constant field. GetParameterValue
 * resolves that choice into a TypedValue and falls back to the inherited Empty() value when
 * nothing is found.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public class TextFunctionParameter : FunctionParameter<ParameterType>
    {

        [DataMember(Order = 1, Name = "ParameterType")]
        [JsonConfEditor(Label = "Parameter type",
                             DefaultValue = ParameterType.Property)]
        public override ParameterType ParameterType
        {
            get
            {
                return parameterType;
            }
            set
            {
                parameterType = value;
            }
        }

        private ParameterType parameterType;

        /// <summary>
        /// Limited to text and multi-line text property definitions; AllowEmpty lets the field stay
        /// unset.
        /// </summary>
        [DataMember(Order = 2, Name = "Property")]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText }, AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Property",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public sealed override MFIdentifier Property
        {
            get
            {
                return property;
            }
            set
            {
                property = value;
            }
        }

        private MFIdentifier property;

        /// <summary>
        /// Hidden by default and shown only when ParameterType is Constant, the mirror of the
        /// Property field's rule.
        /// </summary>
        [DataMember(Order = 2, Name = "Constant")]
        [JsonConfEditor(
            Label = "Constant",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public override string Constant
        {
            get
            {
                return constant;
            }
            set
            {
                constant = value;
            }
        }

        private string constant;

        public override TypedValue GetParameterValue(ObjVerEx obj)
        {
            switch (this.ParameterType)
            {
                case ParameterType.Property:
                    {
                        // A null obj skips the lookup, so property stays null and the empty value
                        // is returned below.
                        PropertyValue property = obj?.GetProperty(this.Property);

                        return property != null ? property.TypedValue : Empty();
                    }
                case ParameterType.Constant:
                    {
                        // Built by ConstantToTypedValue, which wraps the configured string as a
                        // single-line text value.
                        TypedValue constant = this.ConstantToTypedValue();

                        return constant != null ? constant : Empty();
                    }
                default:
                    {
                        // Reached only for a ParameterType value other than Property or Constant,
                        // such as an unknown number in stored configuration.
                        throw new Exception(string.Format("Unrecognized parameter type {0}", ParameterType));
                    }
            }
        }

        protected override MFDataType DataType => MFDataType.MFDatatypeMultiLineText;

        protected override TypedValue ConstantToTypedValue()
        {
            var val = new TypedValue();

            // The constant string is stored with the single-line text data type.
            val.SetValue(MFDataType.MFDatatypeText, this.Constant);

            return val;
        }

    }

}
