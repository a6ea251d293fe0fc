using System.Collections.Generic;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Common.Functions
{
    /// <summary>
    /// The base implementation for all built-in functions, to be used when you don't want to build a whole .NET library.
    /// </summary>
    public abstract class Function : IFunction
    {
        /// <summary>
        /// Implements the IFunction.Calculate method, which exposes the details of the property definition and object version to enable more complicated functions.
        /// </summary>
        /// <param name="values">The values from the source object.</param>
        /// <param name="fromPropertyDef">The property definition of the source object.</param>
        /// <param name="toPropDef">The property definition of the destination property.</param>
        public abstract TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault);

        /// <summary>Returns the result as a .NET value; only functions that support it override this.</summary>
        public virtual object Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, Vault vault) => throw new System.NotSupportedException(GetType().Name);

        /// <summary>
        /// Virtual so a function can use full property definitions; the default reduces them to
        /// data types and the value list.
        /// </summary>
        public virtual PropertyValue Calculate(IEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault)
        {
            // The destination value list is passed on so a count can resolve to a lookup item.
            var result = Calculate(values, fromPropertyDef.DataType, toPropDef.DataType, toPropDef.ValueList, vault);

            // Wraps the typed result into a property value bound to the destination definition,
            // ready to be set on the object.
            return PropertyValueCreation.CreateProperty(toPropDef, result);
        }
    }
}
