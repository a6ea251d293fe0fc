/*
 * Supplies a function parameter read from a lookup or multi-select lookup property of an object.
 * GetParameterValue looks the configured property up on the given object. A multi-select lookup
 * value is converted to its unlocalized text and rewrapped as a text TypedValue, while any other
 * property value is returned as stored. A null object or a missing property yields Empty().
 * ConstantToTypedValue instead builds a multi-select lookup value from the Constant string.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    public class LookupFunctionParameter : FunctionParameter<ParameterType>
    {
        /// <summary>
        /// Hidden in the editor, with Property as the default, so configurations normally read the
        /// value from the object.
        /// </summary>
        [DataMember(Order = 1, Name = "ParameterType")]
        [JsonConfEditor(Label = "Parameter type", DefaultValue = ParameterType.Property, Hidden = true)]
        public override ParameterType ParameterType { get; set; }

        [DataMember(Order = 2, Name = "Property")]
        [MFPropertyDef(AllowEmpty = true, Datatypes = new[] {MFDataType.MFDatatypeMultiSelectLookup, MFDataType.MFDatatypeLookup })]
        [JsonConfEditor(Label = "Property", Hidden = false)]
        public sealed override MFIdentifier Property { get; set; }

        [DataMember(Order = 2, Name = "Constant")]
        [JsonConfEditor(Label = "Constant", Hidden = true, ShowWhen = ".parent._children{ .key == 'ParameterType' && .value == 'Constant' }")]
        public override string Constant { get; set; }

        public override TypedValue GetParameterValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            if (obj != null)
            {
                return GetParameterValueFromProperty(obj);
            }

            return Empty();
        }

        private TypedValue GetParameterValueFromProperty(MFiles.VAF.Common.ObjVerEx obj)
        {
            // When the vault or its property operations are null, propDef is null, the check below
            // fails, and the plain property value is returned.
            var propDef = obj?.Vault?.PropertyDefOperations?.GetPropertyDef(Property);

            if (propDef?.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                return GetLookupParameterValue(obj);
            }

            // A property that is not on the object falls back to Empty() rather than returning
            // null.
            return obj?.GetProperty(Property)?.TypedValue ?? Empty();
        }

        private TypedValue GetLookupParameterValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            // When the property is absent, objects is null and that null is passed on to ConvertTo
            // as is.
            var objects = obj?.GetProperty(Property)?.TypedValue?.GetValueAsUnlocalizedText();

            return global::Fenleno.VAF.Helpers.Extensions.NetTypeToTypedValue.ConvertTo(objects, MFDataType.MFDatatypeText);
        }

        protected override MFDataType DataType => MFDataType.MFDatatypeMultiSelectLookup;

        protected override TypedValue ConstantToTypedValue()
        {
            var typedValue = new TypedValue();
            typedValue.SetValue(MFDataType.MFDatatypeMultiSelectLookup, Constant);
            return typedValue;
        }
    }
}
