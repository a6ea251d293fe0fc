/*
 * Supplies the amount to add for a date function, taken from a constant typed in the configuration
 * or from a property on the object being processed. GetParameterValue picks the source from
 * ParameterType. The constant path goes through ConstantToTypedValue, which parses the text as a
 * whole number. Both paths swap a null result for Empty().
 */
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract()]
    public class AdditionValueParameter : FunctionParameter<ParameterType>
    {
        /// <summary>
        /// Parameter to add value. Type could be constant or any property. 
        /// </summary>
        [DataMember(Order = 3, Name = "ValueType")]
        [JsonConfEditor(Label = "Value type", DefaultValue = ParameterType.Constant)]
        public override ParameterType ParameterType { get; set; } = ParameterType.Constant;
        /// <summary>
        /// Constant to add
        /// </summary>
        [DataMember(Order = 4, Name = "ValueConstant")]
        [JsonConfIntegerEditor(Label = "Value to add", DefaultValue = 0, Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Property' }")]
        public override string Constant { get; set; }
        /// <summary>
        /// Property to add
        /// </summary>
        [DataMember(Order = 4, Name = "ValueProperty")]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64, MFDataType.MFDatatypeFloating }, AllowEmpty = true)]
        [JsonConfEditor(Label = "Value to add", Hidden = true, ShowWhen = ".parent._children{ .key == 'ValueType' && .value == 'Property' }")]
        public sealed override MFIdentifier Property { get; set; }

        public override TypedValue GetParameterValue(ObjVerEx obj)
        {
            // Any ParameterType value other than Property or Constant reaches the default branch
            // and throws.
            switch (ParameterType)
            {
                case ParameterType.Property:
                    TypedValue valFromProp;

                    // A null object skips the property read and ends up as Empty(), just as a
                    // missing property value does.
                    if (obj == null)
                    {
                        valFromProp = null;
                    }
                    else 
                    {
                        // A null value returned for Property is handled the same way as a null
                        // object.
                        var propVal = obj.GetProperty(Property);
                        if (propVal == null) valFromProp = null;
                        else valFromProp = propVal.TypedValue;
                    }

                    if (valFromProp == null) 
                        valFromProp = Empty();

                    return valFromProp;

                case ParameterType.Constant:

                    TypedValue valFromText = ConstantToTypedValue();
                    
                    if (valFromText == null) 
                        valFromText = Empty();

                    return valFromText;

                default:
                    throw new Exception($"Unrecognized parameter type {ParameterType}");
            }
        }

        protected override MFDataType DataType 
        {
            get => MFDataType.MFDatatypeFloating;
        }

        protected override TypedValue ConstantToTypedValue()
        {
            // The thread culture is switched to the user's culture before int.TryParse runs, so
            // the number is parsed with the user's number format.
            Culture.SetThreadCultureToUserCulture();

            TypedValue val = new TypedValueClass();

            if (!string.IsNullOrWhiteSpace(Constant))
            {
                // Only whole numbers parse. "5" becomes Integer 5. "2.5", "abc", an empty string
                // or blank text fall through to a typed Integer NULL.
                if (int.TryParse(Constant, out int value))
                {
                    val.SetValue(MFDataType.MFDatatypeInteger, value);
                    return val;
                }
            }

            // A typed NULL is returned instead of a null reference, so the null check in
            // GetParameterValue never swaps the constant path's result for Empty().
            val.SetValueToNULL(MFDataType.MFDatatypeInteger);

            return val;
        }
    }
}
