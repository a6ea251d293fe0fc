// Stand-in for the M-Files COM API (MFilesAPI) member VaultObjectOperations.GetLatestObjVerEx, called by the
// document processing module (014) and others: the latest version of an object, optionally the checked-out one.
namespace MFilesAPI
{
    public partial class VaultObjectOperations
    {
        public ObjVer GetLatestObjVerEx(ObjID objID, bool allowCheckedOut, bool updateFromServer = false, bool notLatestIfDeleted = false)
            => GetLatestObjVer(objID, allowCheckedOut, updateFromServer);
    }
}

namespace MFilesAPI
{
    /// <summary>
    /// Stand-in for the M-Files COM API interface IObjectFile, which ObjectFile implements; only the
    /// members the parts call through it (014 Helpers/FileHelpers.cs, 007 and 028 log file names).
    /// </summary>
    public interface IObjectFile
    {
        int ID { get; }
        FileVer FileVer { get; }
        string Title { get; }
        string Extension { get; }
        string GetNameForFileSystem();
    }

    public partial class ObjectFile : IObjectFile { }
}
