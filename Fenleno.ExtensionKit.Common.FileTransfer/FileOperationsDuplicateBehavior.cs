using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.DuplicateDetection;

namespace Fenleno.ExtensionKit.Common.FileTransfer
{
    /// <summary>
    /// The DuplicateBehavior forms of file creation that FileSystemConnection.cs calls (the newer generation of this
    /// API), on the overwrite flag every transport (Fenleno.ExtensionKit.Common.NetworkFileTransfer, Fenleno.ExtensionKit.Common.Sftp, Fenleno.ExtensionKit.Common.LocalFileTransfer) has: Skip keeps an existing file, Overwrite
    /// replaces it, CreateNew writes beside it under the first free "name-N.ext" (the suffix vault files get in
    /// DuplicateBehaviorExtensions).
    /// </summary>
    public static class FileOperationsDuplicateBehavior
    {
        public static void Create(this IFileOperations operations, string path, byte[] contents, DuplicateBehavior duplicateBehavior)
            => operations.Create(Target(operations, path, duplicateBehavior), contents, duplicateBehavior != DuplicateBehavior.Skip);

        public static void Create(this IFileOperations operations, string path, string contents, DuplicateBehavior duplicateBehavior)
            => operations.Create(Target(operations, path, duplicateBehavior), contents, duplicateBehavior != DuplicateBehavior.Skip);

        public static void CreateMany(this IFileOperations operations, Dictionary<string, byte[]> files, DuplicateBehavior duplicateBehavior)
        {
            foreach (var file in files ?? new Dictionary<string, byte[]>())
                operations.Create(file.Key, file.Value, duplicateBehavior);
        }

        private static string Target(IFileOperations operations, string path, DuplicateBehavior duplicateBehavior)
        {
            if (duplicateBehavior != DuplicateBehavior.CreateNew || !operations.Exists(path))
                return path;

            var separator = System.Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
            var dot = path.LastIndexOf('.');
            var stem = dot > separator ? path.Substring(0, dot) : path;
            var extension = dot > separator ? path.Substring(dot) : "";
            var n = 1;
            while (operations.Exists($"{stem}-{n}{extension}"))
                n++;
            return $"{stem}-{n}{extension}";
        }
    }
}
