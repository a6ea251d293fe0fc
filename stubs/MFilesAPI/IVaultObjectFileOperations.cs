// Stand-in for the M-Files COM API interface IVaultObjectFileOperations, which VaultObjectFileOperations implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface IVaultObjectFileOperations
    {
        ObjectFiles GetFiles(ObjVer objVer);
        ObjectFiles GetFilesForModificationInEventHandler(ObjVer objVer);
    }
    public partial class VaultObjectFileOperations : IVaultObjectFileOperations { }
}
