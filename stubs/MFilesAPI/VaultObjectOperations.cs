// Stand-in for the M-Files COM API (MFilesAPI) member VaultObjectOperations.GetLatestObjVerEx, called by the
// document processing module (Fenleno.ExtensionKit.Modules.DocumentProcessing) and others: the latest version of an object, optionally the checked-out one.
namespace MFilesAPI
{
    public partial class VaultObjectOperations
    {
        public ObjVer GetLatestObjVerEx(ObjID objID, bool allowCheckedOut, bool updateFromServer = false, bool notLatestIfDeleted = false)
            => GetLatestObjVer(objID, allowCheckedOut, updateFromServer);
    }
}
