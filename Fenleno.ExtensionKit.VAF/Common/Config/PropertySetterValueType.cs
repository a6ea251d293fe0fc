/*
 * Whether a property setter writes a plain value or a function's result.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum PropertySetterValueType
    {
        Value,
        Function,        
    }
}
