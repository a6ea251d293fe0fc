// Stand-in for MFiles.VAF.VaultApplicationBase (continued): the application's running status (Fenleno.ExtensionKit.Common ScheduledRulesTaskManagerEx).
namespace MFiles.VAF
{
    /// <summary>Where the application is in its life cycle.</summary>
    public enum ApplicationRunningStatus { notStarted, starting, started, stopping, stopped }

    public abstract partial class VaultApplicationBase
    {
        public ApplicationRunningStatus ApplicationRunningStatus { get; protected set; } = ApplicationRunningStatus.notStarted;
    }
}
