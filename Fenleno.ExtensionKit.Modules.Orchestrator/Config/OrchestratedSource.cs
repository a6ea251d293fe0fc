/*
 * Enumerates three orchestration source options, numbered from zero to two.
 */
namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
    public enum OrchestratedSource
    {
        Source = 0,
        VaultSearch = 1,
        Specify = 2
    }
}
