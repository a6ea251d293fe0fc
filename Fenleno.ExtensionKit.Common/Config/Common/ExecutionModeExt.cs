/*
 * Distinguishes event-handler execution (0) from background execution (1).
 */
namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public enum ExecutionModeExt
    {
        EventHandler = 0,
        Background = 1
    }
}
