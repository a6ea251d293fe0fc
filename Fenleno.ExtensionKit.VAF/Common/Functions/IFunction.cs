/*
 * Calculates one result from many typed values, either for a target property definition or for a
 * data type and value list.
 */
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public interface IFunction
    {
        PropertyValue Calculate(IEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault);
        TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toPropDefDataType, int toPropDefValueList, Vault vault);
    }
}
