/*
 * Whether new objects are defined manually or created from a template.
 */
namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
    public enum CreateType
    {
        Manual,
        FromTemplate
    }
}
