/*
 * Configures the number added in a date function. It is either a whole-number constant typed in an
 * integer editor, or the value of an integer, 64-bit integer or floating property read from the
 * object. FunctionParameter.GetParameterValue turns it into a TypedValue. The ValueType choice
 * toggles which of the two inputs the editor shows.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Configuration = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class AdditionValueParameter : FunctionParameter
    {
        /// <summary>
        /// Initialised to Constant so a new instance matches the editor's DefaultValue for
        /// ValueType.
        /// </summary>
        private ParameterType _parameterType = ParameterType.Constant;
        private string _constant;
        private Configuration.MFIdentifier _property;

        [DataMember(Name = "ValueType", Order = 3)]
        [Configuration.JsonConfEditorAttribute(Label = "Value type", DefaultValue = ParameterType.Constant)]
        public override ParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        [DataMember(Name = "ValueConstant", Order = 4)]
        [Configuration.JsonConfIntegerEditor(Label = "Value to add", DefaultValue = 0, Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Property' }")]
        public override string Constant
        {
            get { return _constant; }
            set { _constant = value; }
        }

        [DataMember(Name = "ValueProperty", Order = 4)]
        [Configuration.MFPropertyDef(
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64, MFDataType.MFDatatypeFloating },
            AllowEmpty = true)]
        [Configuration.JsonConfEditor(Label = "Value to add", Hidden = true, ShowWhen = ".parent._children{ .key == 'ValueType' && .value == 'Property' }")]
        public sealed override Configuration.MFIdentifier Property
        {
            get { return _property; }
            set { _property = value; }
        }

        /// <summary>
        /// Only used by GetParameterValue's NULL fallback. ConstantToTypedValue never returns null,
        /// so in practice this type is reached only when the object has no value for the configured
        /// property.
        /// </summary>
        protected override MFDataType DataType => MFDataType.MFDatatypeFloating;

        protected override TypedValue ConstantToTypedValue()
        {
            // The TryParse below reads the current thread culture, so this call decides which
            // digit and sign formats the constant may use.
            Fenleno.VAF.Helpers.Culture.SetThreadCultureToUserCulture();
            var v = new TypedValueClass();
            // Null, empty and whitespace-only constants all become an integer NULL.
            if (!string.IsNullOrWhiteSpace(Constant))
            {
                // int.TryParse accepts only whole numbers. "5" gives integer 5, while "2.5", "abc"
                // or a value beyond the Int32 range give an integer NULL instead of an exception.
                if (int.TryParse(Constant, out int i))
                    v.SetValue(MFDataType.MFDatatypeInteger, i);
                else
                    v.SetValueToNULL(MFDataType.MFDatatypeInteger);
            }
            else
                v.SetValueToNULL(MFDataType.MFDatatypeInteger);

            return v;
        }
    }
}
