using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Modules.DataTransfer
{
    /// <summary>
    /// GAP (part 039): IDirectoryOperations lacks GetSubdirectories(path[, pattern]) and
    /// GetFilesAndSubdirectories(path), which FileSystemConnection.cs calls and which every implementation
    /// (parts 022, 023, 053) has. These extensions call the implementation's own method; drop this file
    /// once the interface declares the three members.
    /// </summary>
    internal static class DirectoryOperationsGapExtensions
    {
        public static IEnumerable<string> GetSubdirectories(this IDirectoryOperations operations, string path)
            => (IEnumerable<string>)operations.GetType().GetMethod("GetSubdirectories", new[] { typeof(string) }).Invoke(operations, new object[] { path });

        public static IEnumerable<string> GetSubdirectories(this IDirectoryOperations operations, string path, string searchPattern)
            => (IEnumerable<string>)operations.GetType().GetMethod("GetSubdirectories", new[] { typeof(string), typeof(string) }).Invoke(operations, new object[] { path, searchPattern });

        public static IEnumerable<string> GetFilesAndSubdirectories(this IDirectoryOperations operations, string path)
            => (IEnumerable<string>)operations.GetType().GetMethod("GetFilesAndSubdirectories", new[] { typeof(string) }).Invoke(operations, new object[] { path });
    }
}
