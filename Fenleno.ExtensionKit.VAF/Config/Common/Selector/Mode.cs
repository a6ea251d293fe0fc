/*
 * Where a selector takes its object from: a custom object, the source object, or a reference.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common.Selector
{
    public enum Mode
    {
        CustomObject = 0,
        SourceObject = 1,
        Reference = 2
    }
}
