/*
 * Two-value enum; Terminate is its default, since it is member zero.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public enum MappingErrorBehaviour
    {
        Terminate,
        Continue
    }
}
