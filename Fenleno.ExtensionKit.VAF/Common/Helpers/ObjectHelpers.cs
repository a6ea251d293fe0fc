/*
 * Static extension helpers around VAF object versions, holding no state of their own. GetFile uses
 * FetchObjectFile to decide which version to read and which of its files to take by filename
 * wildcard, then returns the content as an in-memory stream. FilenameMatchesWildcard tests one
 * file against wildcards whose placeholders are expanded from the object. The version searches
 * walk the object's History, in its own order or reversed, and can keep only labeled versions
 * (tested through HasVersionLabel) and let a caller filter reject candidates.
 */
using MFilesAPI;
using MFilesAPI.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.ExtensionKit.VAF.Common.Helpers
{
    public static class ObjectHelpers
    {
        /// <summary>
        /// A null object gives null; otherwise the lookup carries the object's type, ID, title and
        /// deleted flag, and the version is set only when exactVersion is true, else it keeps the
        /// new Lookup's default.
        /// </summary>
        public static Lookup ToLookup(this MFiles.VAF.Common.ObjVerEx obj, bool exactVersion)
        {
            if (obj == null)
                return null;
            Lookup lookup = new Lookup();
            lookup.ObjectType = obj.Type;
            lookup.Item = obj.ID;
            if (exactVersion)
                lookup.Version = obj.Version;
            lookup.DisplayValue = obj.Title;
            lookup.Deleted = obj.IsDeleted;
            return lookup;
        }

        public static bool FilenameMatchesWildcard(
            this MFiles.VAF.Common.ObjVerEx obj,
            ObjectFile file,
            IEnumerable<string> wildcards)
        {
            // A null file never matches, while a null or empty wildcard list matches any file, so
            // passing no wildcards means no restriction.
            if (file == null)
                return false;
            List<string> wildcardList = wildcards?.ToList<string>();
            if (wildcardList == null || !wildcardList.Any<string>())
                return true;
            foreach (string wildcard in wildcardList)
            {
                // Placeholders are expanded against obj before the wildcard is converted, so a
                // wildcard can depend on the object's properties; a wildcard that yields no
                // pattern is skipped.
                string pattern = FileHelpers.WildcardToRegex(obj != null ? obj.ExpandPlaceholderText(wildcard, true, false) : null);
                if (pattern != null)
                {
                    string input = ((IObjectFile)file).GetNameForFileSystem() ?? string.Empty;
                    // The first matching wildcard ends the search; the one-minute timeout bounds
                    // each regex evaluation.
                    if (Regex.IsMatch(input, pattern, RegexOptions.None, TimeSpan.FromMinutes(1.0)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws when no file is found, so callers never receive null.
        /// </summary>
        public static Stream GetFile(
            MFiles.VAF.Common.ObjVerEx obj,
            string propertyExpression,
            IEnumerable<string> filenameWildcards)
        {
            ObjectFile objectFile = ObjectHelpers.FetchObjectFile(obj, propertyExpression, filenameWildcards);
            if (objectFile == null)
                throw new System.Exception("File was not found.");
            // The download is copied into memory so the returned stream stays readable after the
            // download stream is disposed; the caller owns the returned stream.
            MemoryStream destination = new MemoryStream();
            using (Stream stream = new FileDownloadStream(objectFile, obj.Vault, MFFileFormat.MFFileFormatNative))
                stream.CopyTo(destination);
            // The position is reset to the start after copying, so callers can read directly.
            destination.Position = 0L;
            return destination;
        }

        /// <summary>
        /// The target is the first object reached from obj through the property expression's
        /// reference tree when the expression is not blank (null when obj is null or nothing is
        /// reached), otherwise obj itself.
        /// </summary>
        private static ObjectFile FetchObjectFile(
            MFiles.VAF.Common.ObjVerEx obj,
            string targetPropertyExpression,
            IEnumerable<string> wildcards)
        {
            MFiles.VAF.Common.ObjVerEx target;
            if (!string.IsNullOrWhiteSpace(targetPropertyExpression))
            {
                MFiles.VAF.Common.ObjVerEx referenced;
                if (obj == null)
                {
                    referenced = null;
                }
                else
                {
                    IEnumerable<MFiles.VAF.Common.ObjVerEx> referencedObjects = obj.ExpandReferenceTree(targetPropertyExpression, true);
                    referenced = referencedObjects != null ? referencedObjects.FirstOrDefault<MFiles.VAF.Common.ObjVerEx>() : null;
                }
                target = referenced;
            }
            else
                target = obj;
            // When the target is the same object as obj, compared by object ID string, and
            // CanModify is true, files are read from its previous version instead.
            if (target != null && target.CanModify && MFiles.VAF.Common.MFUtils.ObjIDString(target.ObjID) == MFiles.VAF.Common.MFUtils.ObjIDString(obj.ObjID))
                target = target.PreviousVersion;
            if (target == null)
                return null;
            // Because ?? binds tighter than ?:, a null vault or a GetFiles result that is not an
            // ObjectFiles collection yields an empty list, so files is never null.
            List<ObjectFile> files = ((IVaultObjectFileOperations)((IVault)target.Vault)?.ObjectFileOperations)?.GetFiles(target.ObjVer) is MFilesAPI.ObjectFiles objectFiles ? objectFiles.Cast<ObjectFile>().ToList<ObjectFile>() : (List<ObjectFile>)null ?? new List<ObjectFile>();
            if (!files.Any<ObjectFile>())
                return null;
            List<string> wildcardList = wildcards != null ? wildcards.ToList<string>() : null;
            if (wildcardList == null || !wildcardList.Any<string>())
                return files.FirstOrDefault<ObjectFile>();
            // Wildcard order wins over file order: if the first wildcard matches only the second
            // file and a later wildcard matches both, the second file is returned. Unlike
            // FilenameMatchesWildcard, placeholders are not expanded here.
            foreach (string wildcard in wildcardList)
            {
                string pattern = FileHelpers.WildcardToRegex(wildcard);
                foreach (ObjectFile objectFile in files)
                {
                    // Files with a null or blank file-system name are skipped.
                    string input = objectFile != null ? ((IObjectFile)objectFile).GetNameForFileSystem() : null;
                    if (!string.IsNullOrWhiteSpace(input) && Regex.IsMatch(input, pattern, RegexOptions.None, TimeSpan.FromMinutes(1.0)))
                        return objectFile;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks History in reverse and returns the first entry whose Version exceeds obj's and
        /// passes the filter; a rejected entry lets the walk go on. If reversed History yields
        /// versions 1 to 5 and obj is version 3, version 4 is returned, or version 5 when the
        /// filter rejects 4.
        /// </summary>
        public static MFiles.VAF.Common.ObjVerEx GeNextVersion(
    this MFiles.VAF.Common.ObjVerEx obj,
    Func<MFiles.VAF.Common.ObjVerEx, bool> filter = null)
        {
            // A null obj or null History becomes an empty sequence, so the loop is skipped and
            // null is returned.
            IEnumerator<MFiles.VAF.Common.ObjVerEx> enumerator = ((obj != null ? obj.History : (IEnumerable<MFiles.VAF.Common.ObjVerEx>)null) ?? (IEnumerable<MFiles.VAF.Common.ObjVerEx>)new List<MFiles.VAF.Common.ObjVerEx>()).Reverse<MFiles.VAF.Common.ObjVerEx>().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    MFiles.VAF.Common.ObjVerEx ver = enumerator.Current;
                    // A null entry ends the whole search with null instead of being skipped.
                    if (obj == null || ver == null)
                        return null;
                    if (ver.Version > obj.Version)
                    {
                        if (filter != null && !filter(ver))
                            continue;
                        return ver;
                    }
                }
            }
            finally
            {
                enumerator?.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Same walk as GeNextVersion, but a candidate also needs a non-empty version label; a null
        /// label accepts any labeled version, otherwise the label must equal it exactly (ordinal,
        /// case-sensitive).
        /// </summary>
        public static MFiles.VAF.Common.ObjVerEx GeNextLabeledVersion(
            this MFiles.VAF.Common.ObjVerEx obj,
            string label = null,
            Func<MFiles.VAF.Common.ObjVerEx, bool> filter = null)
        {
            IEnumerator<MFiles.VAF.Common.ObjVerEx> enumerator = ((obj != null ? obj.History : (IEnumerable<MFiles.VAF.Common.ObjVerEx>)null) ?? (IEnumerable<MFiles.VAF.Common.ObjVerEx>)new List<MFiles.VAF.Common.ObjVerEx>()).Reverse<MFiles.VAF.Common.ObjVerEx>().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    MFiles.VAF.Common.ObjVerEx ver = enumerator.Current;
                    if (obj == null || ver == null)
                        return null;
                    if (ver.Version > obj.Version && ObjectHelpers.HasVersionLabel(ver, out string versionLabel) && (label == null || !(versionLabel != label)))
                    {
                        if (filter != null && !filter(ver))
                            continue;
                        return ver;
                    }
                }
            }
            finally
            {
                enumerator?.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry of the reversed History that passes the filter, with no
        /// comparison against obj's version; a null obj or no match gives null.
        /// </summary>
        public static MFiles.VAF.Common.ObjVerEx GeFirstVersion(
            this MFiles.VAF.Common.ObjVerEx obj,
            Func<MFiles.VAF.Common.ObjVerEx, bool> filter = null)
        {
            foreach (MFiles.VAF.Common.ObjVerEx objVerEx in (obj != null ? obj.History : (IEnumerable<MFiles.VAF.Common.ObjVerEx>)null)?.Reverse<MFiles.VAF.Common.ObjVerEx>() ?? (IEnumerable<MFiles.VAF.Common.ObjVerEx>)new List<MFiles.VAF.Common.ObjVerEx>())
            {
                if (filter == null || filter(objVerEx))
                    return objVerEx;
            }
            return null;
        }

        /// <summary>
        /// Like GeFirstVersion, but only entries carrying a version label, equal to label when one
        /// is given, are considered.
        /// </summary>
        public static MFiles.VAF.Common.ObjVerEx GetFirstLabeledVersion(
            this MFiles.VAF.Common.ObjVerEx obj,
            string label = null,
            Func<MFiles.VAF.Common.ObjVerEx, bool> filter = null)
        {
            foreach (MFiles.VAF.Common.ObjVerEx ver in (obj != null ? obj.History : (IEnumerable<MFiles.VAF.Common.ObjVerEx>)null)?.Reverse<MFiles.VAF.Common.ObjVerEx>() ?? (IEnumerable<MFiles.VAF.Common.ObjVerEx>)new List<MFiles.VAF.Common.ObjVerEx>())
            {
                if (ObjectHelpers.HasVersionLabel(ver, out string versionLabel) && (label == null || !(versionLabel != label)) && (filter == null || filter(ver)))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Same as GeFirstVersion but walks History in its own order, so without a filter the two
        /// return opposite ends of the sequence.
        /// </summary>
        public static MFiles.VAF.Common.ObjVerEx GeLatestVersion(
    this MFiles.VAF.Common.ObjVerEx obj,
    Func<MFiles.VAF.Common.ObjVerEx, bool> filter = null)
        {
            foreach (MFiles.VAF.Common.ObjVerEx objVerEx in (obj != null ? obj.History : (IEnumerable<MFiles.VAF.Common.ObjVerEx>)null) ?? (IEnumerable<MFiles.VAF.Common.ObjVerEx>)new List<MFiles.VAF.Common.ObjVerEx>())
            {
                if (filter == null || filter(objVerEx))
                    return objVerEx;
            }
            return null;
        }

        /// <summary>
        /// Labeled counterpart of GeLatestVersion, using the same label rules as
        /// GetFirstLabeledVersion.
        /// </summary>
        public static MFiles.VAF.Common.ObjVerEx GetLatestLabeledVersion(
            this MFiles.VAF.Common.ObjVerEx obj,
            string label = null,
            Func<MFiles.VAF.Common.ObjVerEx, bool> filter = null)
        {
            foreach (MFiles.VAF.Common.ObjVerEx ver in (obj != null ? obj.History : (IEnumerable<MFiles.VAF.Common.ObjVerEx>)null) ?? (IEnumerable<MFiles.VAF.Common.ObjVerEx>)new List<MFiles.VAF.Common.ObjVerEx>())
            {
                if (ObjectHelpers.HasVersionLabel(ver, out string versionLabel) && (label == null || !(versionLabel != label)) && (filter == null || filter(ver)))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Reads the built-in version label property as text; label is always assigned, and null or
        /// empty text counts as no label.
        /// </summary>
        public static bool HasVersionLabel(this MFiles.VAF.Common.ObjVerEx ver, out string label)
        {
            label = ver.GetPropertyText((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel);
            return !string.IsNullOrEmpty(label);
        }

        /// <summary>
        /// Matches on file ID alone, not on the file's own version, and gives false when GetFiles
        /// returns no ObjectFiles collection.
        /// </summary>
        public static bool VersionContainsFile(this MFiles.VAF.Common.ObjVerEx ver, ObjectFile file)
        {
            IEnumerable<ObjectFile> files = ((IVaultObjectFileOperations)((IVault)ver.Vault).ObjectFileOperations).GetFiles(ver.ObjVer) is MFilesAPI.ObjectFiles objectFiles ? objectFiles.Cast<ObjectFile>() : null;
            return files != null && files.Any<ObjectFile>(f => f.ID == file.ID);
        }

        /// <summary>
        /// True when the version holds at least one file; a GetFiles result that is not an
        /// ObjectFiles collection counts as none.
        /// </summary>
        public static bool VersionContainsFiles(this MFiles.VAF.Common.ObjVerEx ver)
        {
            IEnumerable<ObjectFile> files = ((IVaultObjectFileOperations)((IVault)ver.Vault).ObjectFileOperations).GetFiles(ver.ObjVer) is MFilesAPI.ObjectFiles objectFiles ? objectFiles.Cast<ObjectFile>() : null;
            return files != null && files.Any<ObjectFile>();
        }
    }
}
