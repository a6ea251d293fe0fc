/*
 * Base for value-conversion functions: subclasses implement the type-level Calculate, and the
 * property-level overload takes the source and target data types and the target value list from
 * the property definitions, calls it, and wraps the result for the target property.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public abstract class Function : IFunction
    {
        public abstract TypedValue Calculate(
            IEnumerable<TypedValue> values,
            MFDataType fromDataType,
            MFDataType toDataType,
            int toValueList,
            Vault vault);

        public virtual PropertyValue Calculate(
            IEnumerable<TypedValue> values,
            PropertyDef fromPropertyDef,
            PropertyDef toPropDef,
            Vault vault)
        {
            TypedValue calculate = this.Calculate(values, ((IPropertyDef)fromPropertyDef).DataType, ((IPropertyDef)toPropDef).DataType, ((IPropertyDef)toPropDef).ValueList, vault);
            return PropertyValueCreation.CreateProperty(toPropDef, calculate);
        }
    }
}
