/*
 * Whether a parameter's value is read from a property or given as a constant.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum ParameterType
    {
        Property,
        Constant
    }
}
