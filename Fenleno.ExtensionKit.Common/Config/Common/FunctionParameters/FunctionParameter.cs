/*
 * Shared base for configurable function arguments whose kind is chosen by the enum T. Each
 * subclass supplies GetParameterValue, the constant parser and the M-Files data type, and may
 * override Property and Constant to change their editor attributes and serialized names. Empty()
 * lets subclasses return a NULL value typed with their own DataType when no value can be found.
 */
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public abstract class FunctionParameter<T> : IFunctionParameter
    {
        #region Configuration

        [DataMember(Order = 1, Name = "ParameterType")]
        public abstract T ParameterType { get; set; }

        /// <summary>
        /// Property to get parameter value from.
        /// </summary>
        [DataMember(Order = 2, Name = "Property")]
        [MFPropertyDef(
            AllowEmpty = true
        )]
        [JsonConfEditor(
            Label = "Property",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public virtual MFIdentifier Property { get; set; }

        /// <summary>
        /// Constant parameter value.
        /// </summary>
        [DataMember(Order = 2, Name = "Constant")]
        [JsonConfEditor(
            Label = "Constant",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public virtual string Constant { get; set; }

        #endregion Configuration

        #region Functionality

        public abstract TypedValue GetParameterValue(ObjVerEx obj);
        protected abstract TypedValue ConstantToTypedValue();
        protected abstract MFDataType DataType { get; }

        protected TypedValue Empty()
        {
            var typedValue = new TypedValueClass();
            // The data type comes from the subclass, so a date parameter yields a NULL Date and a
            // numeric one a NULL Floating value.
            typedValue.SetValueToNULL(DataType);
            return typedValue;
        }

        #endregion Functionality
    }
}
