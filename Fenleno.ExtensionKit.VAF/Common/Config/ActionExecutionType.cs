/*
 * Action execution kinds: inside the transaction or as long-running work.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum ActionExecutionType
    {
        Transactional,
        LongRunning,
    }
}
