/*
 * Whether a calculation spans a parent and its children or one object.
 */
namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
    public enum Mode
    {
        ParentChildren,
        SingleObject
    }
}
