/*
 * Base class for one function input, resolved per object version either from a property value or
 * from a constant string. GetParameterValue switches on ParameterType. Subclasses supply
 * ConstantToTypedValue to convert the constant, and DataType to type the NULL returned when no
 * value is found. Subclasses override the three configuration properties to change their
 * serialized names, allowed property types and editors.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public abstract class FunctionParameter
    {
        private ParameterType _parameterType;
        private MFIdentifier _property;
        private string _constant;

        [DataMember(Name = "ParameterType", Order = 1)]
        [JsonConfEditor(Label = "Parameter type", DefaultValue = ParameterType.Property)]
        public virtual ParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        [DataMember(Name = "Property", Order = 2)]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(Label = "Property", Hidden = false, HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public virtual MFIdentifier Property
        {
            get { return _property; }
            set { _property = value; }
        }

        [DataMember(Name = "Constant", Order = 2)]
        [JsonConfEditor(Label = "Constant", Hidden = true, ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public virtual string Constant
        {
            get { return _constant; }
            set { _constant = value; }
        }

        /// <summary>
        /// Returns a TypedValue or throws. A missing property value, or a null result from the
        /// constant conversion, becomes a NULL of the subclass's DataType.
        /// </summary>
        public TypedValue GetParameterValue(ObjVerEx obj)
        {
            switch (ParameterType)
            {
                case ParameterType.Property:
                    // A null property value here, or a null TypedValue on it, falls back to
                    // Empty() below.
                    var propertyValue = obj.GetProperty(Property);
                    var propertyTypedValue = propertyValue?.TypedValue;

                    if (propertyTypedValue == null)
                        propertyTypedValue = Empty();

                    return propertyTypedValue;

                case ParameterType.Constant:
                    var constantTypedValue = ConstantToTypedValue();

                    if (constantTypedValue == null)
                        constantTypedValue = Empty();

                    return constantTypedValue;

                default:
                    // Only reached for a ParameterType value that is neither Property nor
                    // Constant, such as an undefined enum number.
                    throw new Exception(string.Format("Unrecognized parameter type {0}", ParameterType));
            }
        }

        protected abstract TypedValue ConstantToTypedValue();
        protected abstract MFDataType DataType { get; }

        /// <summary>
        /// Builds a NULL TypedValue of the subclass's DataType.
        /// </summary>
        private TypedValue Empty()
        {
            var v = new TypedValueClass();
            v.SetValueToNULL(DataType);
            return v;
        }
    }
}
