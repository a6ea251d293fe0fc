/*
 * Maps an object version and its files to paths on disk under one of two layouts chosen by
 * FolderStructure. In the Flat layout all objects share the given folder, and each file name is
 * prefixed with the object's version string and a double underscore. In the Hierarchy layout each
 * object gets a subfolder named by that string, and files keep their own names. GetObjectFolder
 * and GetObjectFileName together give a file's location, and GetObjectFilesAndFolders finds what
 * an object already has on disk under the same rules. The ObjVerEx overloads only turn the object
 * into its version string and delegate.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public abstract class ObjectTransferFolderSettings
                 : FolderSettings
    {
        /// <summary>
        /// Must be set before any path method is called; a value other than Flat or Hierarchy makes
        /// those methods throw.
        /// </summary>
        private DataTransferFolderStructure m_folderStructure;

        public DataTransferFolderStructure FolderStructure
        {
            get => m_folderStructure;
            set => m_folderStructure = value;
        }

        public string GetObjectFileName(ObjVerEx obj, ObjectFile file)
        {
            // A null object yields a null string, which the string overload then rejects with
            // "Object not set.".
            string objVerString = obj is null ? null : obj.TryGetObjVerString();

            return GetObjectFileName(objVerString, file);
        }

        public string GetObjectFileName(string objVerString, ObjectFile file)
        {
            if (objVerString is null)
                throw new Exception("Object not set.");

            if (file is null)
                throw new Exception("Object file not set.");

            switch (FolderStructure)
            {
                case DataTransferFolderStructure.Flat:
                    // With version string V and file name F this returns "V__F", which keeps files
                    // of different objects apart in the shared folder.
                    return objVerString + "__" + file.GetNameForFileSystem();

                case DataTransferFolderStructure.Hierarchy:
                    return file.GetNameForFileSystem();

                default:
                    throw new Exception($"Unsupported folder structure {FolderStructure}.");
            }
        }

        public string GetObjectFolder(ObjVerEx obj, string folder)
        {
            string objVerString = obj is null ? null : obj.TryGetObjVerString();

            return GetObjectFolder(objVerString, folder);
        }

        public string GetObjectFolder(string objVerString, string folder)
        {
            if (objVerString is null)
                throw new Exception("Object not set.");

            if (string.IsNullOrWhiteSpace(folder))
                throw new Exception("Folder not set.");

            switch (FolderStructure)
            {
                case DataTransferFolderStructure.Flat:
                    return folder;

                case DataTransferFolderStructure.Hierarchy:
                    // With folder "out" and version string V this gives out/V, using the
                    // platform's path separator.
                    return Path.Combine(folder, objVerString);

                default:
                    throw new Exception($"Unsupported folder structure {FolderStructure}.");
            }
        }

        public IEnumerable<string> GetObjectFilesAndFolders(string objVerString, string folder)
        {
            if (objVerString is null)
                throw new Exception("Object not set.");

            if (string.IsNullOrWhiteSpace(folder))
                throw new Exception("Folder not set.");

            switch (FolderStructure)
            {
                case DataTransferFolderStructure.Hierarchy:
                    // The object's subfolder is returned as the only entry, without checking that
                    // it exists.
                    return new string[] { GetObjectFolder(objVerString, folder) };

                case DataTransferFolderStructure.Flat:
                    // Only files directly in the folder are listed, and GetFiles throws if the
                    // folder does not exist.
                    var directory = new DirectoryInfo(folder);

                    // The prefix match includes the double underscore separator, so only this
                    // object's files are picked up.
                    var baseFiles = directory.GetFiles()
                                             .Where(f => f != null && f.Name.StartsWith(objVerString + "__"));

                    // An object with no matching files gives an empty sequence.
                    return baseFiles.Select(f => f.FullName);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
