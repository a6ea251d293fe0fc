/*
 * Picks files from configured M-Files objects. The base ObjectSelector resolves one or more
 * objects from its Mode settings. The vault's ObjectFileOperations then lists the files of each
 * object's version, and ObjectHelpers.FilenameMatchesWildcard filters them by FilenameWildcard.
 * Single-file methods return the first match or null. Multi-file methods return every match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Common.Selector
{
    [DataContract]
    public class ObjectFileSelector : ObjectSelector
    {
        /// <summary>
        /// Passed with the object and each file to ObjectHelpers.FilenameMatchesWildcard. The
        /// default "*" also applies when the configuration omits the member.
        /// </summary>
        [DataMember(Order = 100, Name = "FilenameWildcard", IsRequired = false)]
        [JsonConfEditor(
            Label = "Filename wildcard",
            TypeEditor = "placeholderText",
            IsRequired = false,
            DefaultValue = "*",
            HelpText = "Filename wildcard used to select file from object."
        )]
        public string FilenameWildcard { get; set; } = "*";

        #region public

        /// <summary>
        /// Resolves the object through the vault-only base overload, which throws for SourceObject
        /// and Reference modes, so only CustomObject mode works here.
        /// </summary>
        public ObjectFile GetSelectedFile(Vault vault)
        {
            return this.GetFileFromObject(this.GetSelectedObject(vault));
        }

        public IEnumerable<ObjectFile> GetSelectedFiles(Vault vault)
        {
            return this.GetFilesFromObject(this.GetSelectedObject(vault));
        }

        public ObjectFile GetSelectedFile(ObjVerEx source)
        {
            return this.GetFileFromObject(this.GetSelectedObject(source));
        }

        public IEnumerable<ObjectFile> GetSelectedFiles(ObjVerEx source)
        {
            return this.GetFilesFromObject(this.GetSelectedObject(source));
        }

        /// <summary>
        /// Unlike GetSelectedFiles, this collects matches from every object GetSelectedObjects
        /// returns, such as all Find results in CustomObject mode or all referenced objects in
        /// Reference mode.
        /// </summary>
        public IEnumerable<ObjectFile> GetSelectedFilesFromMultipleObjects(ObjVerEx source)
        {
            return this.GetFilesFromObjects(this.GetSelectedObjects(source));
        }

        public ObjectFile GetFileFromObject(ObjVerEx obj)
        {
            // A null, destroyed or deleted object, or one without an ObjVer, yields null instead
            // of a vault call.
            if (obj == null || obj.IsDestroyed || obj.ObjVer == null || obj.IsDeleted) return null;

            var vaultOwner = obj?.Vault;
            if (vaultOwner == null) return null;
            var objFiles = vaultOwner?.ObjectFileOperations;
            if (objFiles == null) return null;

            var files = objFiles?.GetFiles(obj.ObjVer);
            if (files == null) return null;

            var enumFiles = files.Cast<ObjectFile>();
            // Returns the first match in the order GetFiles lists the files, or null when no file
            // matches.
            return enumFiles?.FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(obj, f, FilenameWildcard));
        }

        /// <summary>
        /// An unusable object yields an empty list, but a missing vault, file operations or file
        /// collection yields null, so callers must handle both.
        /// </summary>
        IEnumerable<ObjectFile> GetFilesFromObject(ObjVerEx obj)
        {
            if (obj == null || obj.IsDestroyed || obj.ObjVer == null || obj.IsDeleted)
                return new List<ObjectFile>();

            var vaultOwner = obj?.Vault;
            if (vaultOwner == null) return null;
            var objFiles = vaultOwner?.ObjectFileOperations;
            if (objFiles == null) return null;

            var files = objFiles?.GetFiles(obj.ObjVer);
            if (files == null) return null;

            // Where is lazy, so the wildcard test runs only when the caller enumerates the result.
            return files
                .Cast<ObjectFile>()
                .Where(f => ObjectHelpers.FilenameMatchesWildcard(obj, f, FilenameWildcard));
        }

        /// <summary>
        /// Requires objs itself to be non-null, because foreach does not guard against null.
        /// </summary>
        IEnumerable<ObjectFile> GetFilesFromObjects(IEnumerable<ObjVerEx> objs)
        {
            var resultList = new List<ObjectFile>();

            foreach (var source in objs)
            {
                // Skips unusable objects instead of failing, including null entries such as the
                // one SourceObject mode wraps when the source is null.
                if (source == null || source.IsDestroyed || source.ObjVer == null || source.IsDeleted)
                    continue;

                var files =
                    source?
                    .Vault?
                    .ObjectFileOperations?
                    .GetFiles(source.ObjVer)?.Cast<ObjectFile>()
                    .Where(f => ObjectHelpers.FilenameMatchesWildcard(source, f, FilenameWildcard));

                // Appends each object's matches in object order into one materialized list.
                resultList.AddRange(files);
            }

            return resultList;
        }

        #endregion public
    }
}
