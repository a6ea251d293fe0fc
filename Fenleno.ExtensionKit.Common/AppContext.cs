/*
 * Lists three application contexts, whose members take the implicit values 0, 1 and 2.
 */
namespace Fenleno.ExtensionKit.Common
{
    public enum AppContext
    {
        VAF,
        IML,
        DocumentActionHandler
    }
}
