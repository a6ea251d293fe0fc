// Stand-in for the M-Files COM API interface IVault, which Vault implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface IVault
    {
        VaultObjectFileOperations ObjectFileOperations { get; }
        VaultPropertyDefOperations PropertyDefOperations { get; }
        VaultObjectOperations ObjectOperations { get; }
    }
    public partial class Vault : IVault { }
}
