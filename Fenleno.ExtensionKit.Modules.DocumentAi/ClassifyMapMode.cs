/*
 * Names the two targets a classifier result can be applied to: the class or a property.
 */
namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config
{
    public enum ClassifyMapMode { Class, Property }
}
