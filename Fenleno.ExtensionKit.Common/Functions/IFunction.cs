/*
 * Contract for turning a set of typed values into one property value or typed value for a given
 * target type.
 */
using MFilesAPI;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Functions
{
    public interface IFunction
    {
        PropertyValue Calculate(IEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault);

        TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toPropDefDataType, int toPropDefValueList = -1, Vault vault = null);
    }
}
