using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;

using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Selector
{
    /// <summary>
    /// Configuration method for file selection from object.
    /// </summary>
    [DataContract]
    public class ObjectFileSelector : ObjectSelector
    {
        /// <summary>
        /// Filename selector wildcard to filter files with name matching provided wildcard.
        /// </summary>
        [DataMember(Order = 100, IsRequired = false, Name = "FilenameWildcard")]
        [JsonConfEditor(Label = "Filename wildcard", TypeEditor = "placeholderText", IsRequired = false, DefaultValue = "*",
            HelpText = "Filename wildcard used to select file from object.")]
        public string FilenameWildcard { get; set; } = "*";

        /// <summary>
        /// Retrieves the selected file.
        /// </summary>
        /// <param name="vault">Vault.</param>
        /// <param name="timeoutInSeconds">Timeout in seconds.</param>
        /// <returns>Object file or <c>null</c> if not found.</returns>
        public ObjectFile GetSelectedFile(Vault vault, int timeoutInSeconds)
        {
            // Without a source object only CustomObject mode can yield an object; SourceObject and
            // Reference modes make GetSelectedObject throw ArgumentException here rather than
            // return null.
            return GetFileFromObject(GetSelectedObject(vault, timeoutInSeconds));
        }

        /// <summary>
        /// Retrieves the selected files.
        /// </summary>
        /// <param name="vault">Vault.</param>
        /// <param name="timeoutInSeconds">Timeout in seconds.</param>
        /// <returns>List of object files or <c>null</c> if not found.</returns>
        public IEnumerable<ObjectFile> GetSelectedFiles(Vault vault, int timeoutInSeconds)
        {
            // Same mode rules as GetSelectedFile; a null object from the selector gives a null
            // result, not an empty sequence, so callers must check both.
            return GetFilesFromObject(GetSelectedObject(vault, timeoutInSeconds));
        }

        /// <summary>
        /// Retrieves the selected file.
        /// </summary>
        /// <param name="source">Source object version.</param>
        /// <param name="timeoutInSeconds">Timeout in seconds.</param>
        /// <returns>Object file <c>null</c> if not found.</returns>
        public ObjectFile GetSelectedFile(ObjVerEx source, int timeoutInSeconds)
        {
            // Returns null when the selector yields no object, when the object has no files, or
            // when no file name matches the wildcard.
            return GetFileFromObject(GetSelectedObject(source, timeoutInSeconds));
        }

        /// <summary>
        /// Retrieves the selected files.
        /// </summary>
        /// <param name="source">Source object version.</param>
        /// <param name="timeoutInSeconds">Timeout in seconds.</param>
        /// <returns>Object file <c>null</c> if not found.</returns>
        public IEnumerable<ObjectFile> GetSelectedFiles(ObjVerEx source, int timeoutInSeconds)
        {
            return GetFilesFromObject(GetSelectedObject(source, timeoutInSeconds));
        }

        /// <summary>
        /// Picks the first file whose name matches FilenameWildcard, in the order GetFiles returns
        /// them; with the default "*" that is simply the first file.
        /// </summary>
        private ObjectFile GetFileFromObject(ObjVerEx obj)
        {
            // Guards every link in the chain used below, so a missing version, vault or file
            // operations object yields null instead of an exception.
            if (obj?.ObjVer == null || obj?.Vault == null || obj.Vault.ObjectFileOperations == null)
            {
                return null;
            }

            var files = obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer);

            if (files == null)
            {
                return null;
            }

            // The wildcard is wrapped in a one-element array because the helper accepts several
            // patterns; a null FilenameWildcard is passed through unchanged.
            var selectedfile = files.Cast<ObjectFile>().FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(obj, f, new[] { FilenameWildcard }));
            return selectedfile;
        }

        private IEnumerable<ObjectFile> GetFilesFromObject(ObjVerEx obj)
        {
            if (obj?.ObjVer == null || obj?.Vault == null || obj.Vault.ObjectFileOperations == null)
            {
                return null;
            }

            var files = obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer);

            if (files == null)
            {
                return null;
            }

            // The filter is deferred: the wildcard is evaluated when the caller enumerates, so
            // changing FilenameWildcard before enumeration changes the result.
            return files.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(obj, f, new[] { FilenameWildcard }));
        }
    }
}
