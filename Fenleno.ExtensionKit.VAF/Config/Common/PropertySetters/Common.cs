/*
 * Choices for property setters: copy from a source or set a value, and whether that value is
 * literal or computed by a function.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
    public enum PropertySetterFromSourceMode
    {
        FromSource = 0,
        SetValue = 1
    }

    public enum PropertySetterValueType
    {
        Value = 0,
        Function = 1
    }
}
