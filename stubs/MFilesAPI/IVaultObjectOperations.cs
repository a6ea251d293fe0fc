// Stand-in for the M-Files COM API interface IVaultObjectOperations, which VaultObjectOperations implements (CreateNewObjectExQuick, Fenleno.VAF.Helpers).
namespace MFilesAPI
{
    public interface IVaultObjectOperations
    {
        int CreateNewObjectExQuick(int objectType, PropertyValues properties, SourceObjectFiles sourceObjectFiles = null,
            bool sfd = false, bool checkIn = true, AccessControlList accessControlList = null);
    }

    /// <summary>CreateNewObjectExQuick is declared in ObjectOperations.cs.</summary>
    public partial class VaultObjectOperations : IVaultObjectOperations { }
}
