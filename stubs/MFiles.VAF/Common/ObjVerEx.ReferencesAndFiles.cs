// Stand-in for MFiles.VAF.Common.ObjVerEx (continued): ExpandReferenceTreesAsLookup (object selectors) and ReplaceFiles (Fenleno.ExtensionKit.Common ObjectHelpers).
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class ObjVerEx
    {
        /// <summary>Follows the reference expression (see ExpandReferenceTree) and gives the first object it reaches, or null.</summary>
        public ObjVerEx ExpandReferenceTreesAsLookup(string expression, bool latest = true)
            => ExpandReferenceTree(expression, latest).FirstOrDefault();

        /// <summary>Replaces the files of the (checked-out) object with the given ones; null leaves the files as they are.</summary>
        public void ReplaceFiles(SourceObjectFiles files)
        {
            if (files == null) return;
            var ops = Vault.ObjectFileOperations;
            var current = ObjVer;
            foreach (ObjectFile f in ops.GetFiles(current).Cast<ObjectFile>().ToList())
                current = ops.RemoveFile(current, f.FileVer).ObjVer;
            foreach (SourceObjectFile f in files)
                ops.AddFile(current, f.Title, f.Extension, f.SourceFilePath);
            Refresh();
        }
    }
}
