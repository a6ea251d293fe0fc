using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.VAF.Helpers.Helpers
{
    /// <summary>
	/// An object that provides various helper methods for working with vault objects and accompanying files.
	/// </summary>
    public static class ObjectHelpers
    {
        /// <summary>
        /// Returns the first object file, matching the given wildcards, from the specified object.
        /// Returns <see langword="null"/> if <see cref="ObjVer"/> is null or if no object files was found.
        /// </summary>
        public static ObjectFile GetFileFromObject(this ObjVerEx obj, params string[] filenameWildcards)
        {
            // Without an ObjVer there is nothing to ask the vault for, so the method returns null
            // rather than throwing.
            if (obj?.ObjVer == null)
                return null;

            // Each step is null-conditional, so a missing vault or file list gives null, not an
            // exception; with no wildcards every file matches and the first file is returned.
            return obj.Vault?.ObjectFileOperations
                ?.GetFiles(obj.ObjVer)
                ?.Cast<ObjectFile>()
                ?.FirstOrDefault(f => FilenameMatchesWildcard(obj, f, filenameWildcards));
        }

        /// <summary>
        /// Returns all object files, matching the given wildcards, from the specified object.
        /// Returns <see langword="null"/> if <see cref="ObjVer"/> is null.
        /// </summary>
        public static IEnumerable<ObjectFile> GetFilesFromObject(this ObjVerEx obj, string filenameWildcard = "*")
        {
            // Callers must handle null here as well as an empty sequence, because a missing ObjVer
            // gives null and not an empty list.
            if (obj?.ObjVer == null)
                return null;

            // The filter is deferred, so wildcards are expanded and matched only when the result
            // is enumerated, once per enumeration.
            return obj.Vault?.ObjectFileOperations
                ?.GetFiles(obj.ObjVer)
                ?.Cast<ObjectFile>()
                ?.Where(f => FilenameMatchesWildcard(obj, f, new[] { filenameWildcard }));
        }

        /// <summary>
        /// Determines if the filename of the specified object file matches any of the wildcards provided. 
        /// </summary>
        /// <param name="obj">A versioned object.</param>
        /// <param name="file">The file that is to be checked.</param>
        /// <param name="wildcards">One or more filename wildcards to compare the object file filename to.</param>
        /// <returns>True on match; false otherwise.</returns>
        public static bool FilenameMatchesWildcard(this ObjVerEx obj, ObjectFile file, IEnumerable<string> wildcards)
        {
            // A null file never matches, even when no wildcards are given.
            if (file == null)
                return false;

            List<string> wildcardList = wildcards?.ToList();
            // No wildcards at all counts as a match, so omitting the filter selects every file.
            if (wildcardList == null || !wildcardList.Any())
                return true;

            foreach (string wildcard in wildcardList) {
                // Placeholders in the wildcard are expanded against the object before it is turned
                // into a regex, so one pattern can match names that depend on the object's
                // properties; a null object skips the expansion.
                string wildcardRegex = FileHelpers.WildcardToRegex(obj?.ExpandPlaceholderText(wildcard, true, false));
                
                // A wildcard that produces no regex is skipped instead of failing the whole check.
                if (wildcardRegex == null)
                    continue;

                // The one-minute timeout limits how long a pathological pattern can run; a null
                // name is treated as an empty string.
                if (Regex.IsMatch(file.GetNameForFileSystem() ?? String.Empty, wildcardRegex, RegexOptions.None, TimeSpan.FromMinutes(1)))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Check if the specified property has been changed between the provided objects.
        /// Use this method if the second version is not used for comparison, which indicates a creation of an object.
        /// </summary>
        public static bool HasPropertyChanged(this ObjVerEx newVersion ,ObjVerEx oldVersion, int prop)
        {
            // A missing new version is reported as unchanged.
            if (newVersion == null)
                return false;

            // A null old version is passed on, so on creation every property with a non-empty
            // value counts as changed.
            List<int> changedList = newVersion.GetChangedProperties(oldVersion)?.ToList();
            if (changedList == null)
                return false;

            return changedList.Contains(prop);
        }

        /// <summary>
        /// Check if any of the specified properties has been changed between the provided objects.
        /// Use this method if the second version is not used for comparison, which indicates a creation of an object.
        /// </summary>
        public static bool HasAnyPropertyChanged(this ObjVerEx newVersion, ObjVerEx oldVersion, IEnumerable<int> props)
        {
            // A null property list counts as no change, not as an error.
            if (newVersion == null || props == null)
                return false;

            List<int> changedList = newVersion.GetChangedProperties(oldVersion)?.ToList();
            if (changedList == null)
                return false;

            // True as soon as any requested ID is among the changed ones; an empty list gives
            // false.
            return props.Intersect(changedList).Any();
        }


        /// <summary>
        /// Get the property definitions of all changed properties between the two provided version objects.
        /// </summary>
        public static IEnumerable<int> GetChangedProperties(this ObjVerEx newVersion, ObjVerEx oldVersion)
        {
            // Null entries are dropped, so the result holds only property definition IDs.
            IEnumerable<PropertyValueChange> propertyChanges = GetPropertyChanges(newVersion, oldVersion);
            return propertyChanges?.Where(p => p != null)
                ?.Select(p => p.PropertyDef);
        }

        /// <summary>
        /// Get the changes of all changed properties between the two provided version objects.
        /// </summary>
        public static IEnumerable<PropertyValueChange> GetPropertyChanges(ObjVerEx newVersion, ObjVerEx oldVersion)
        {
            // With no old version, the change set describes a creation.
            ObjVerChanges versionChanges = new ObjVerChanges(newVersion, oldVersion);
            IEnumerable<PropertyValueChange> propertyChanges = versionChanges.Changed ?? Array.Empty<PropertyValueChange>();

            // On creation, properties that were set but left empty are not reported as changes.
            if (oldVersion == null)
                propertyChanges = propertyChanges.Where(p => p != null && !PropertyValueExtensions.IsEmpty(p.NewValue));

            foreach (var propertyChange in propertyChanges)
            {
                if (propertyChange == null)
                    continue;

                // Added and removed properties are reported without comparing values.
                if (propertyChange.ChangeType != PropertyValueChangeType.Modified)
                {
                    yield return propertyChange;
                    continue;
                }

                /*
				 * The above checks does-not-exist validation, but not property value validation.
				 * The below check ensures that a property in the list with changes did have an actual change in value.
				 * The value has to be different, not empty in the newer version, and not a older version where the values are the same 
				 */
                if (MFilesHelpers.Compare(propertyChange.OldValue, propertyChange.NewValue) != 0)
                    yield return propertyChange;
            }
        }

        #region Version Methods: GetObject and Filter

        /// <summary>
        /// Get the next version Obj VER from OLD to NEW until @filter function returns true
        /// If no next version is found, return null.
        /// </summary>
        public static ObjVerEx GeNextVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
        {
            // History is walked from oldest to newest; only versions above the current one count,
            // so a match is the nearest later version.
            foreach (ObjVerEx ver in obj?.History?.Reverse() ?? new List<ObjVerEx>())
            {
                // A null entry ends the search with null instead of being skipped.
                if (obj == null || ver == null)
                    return null;

                //is ver newer than object
                if (ver.Version <= obj.Version)
                    continue;

                //check filter
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Get the next version Obj VER from OLD to NEW until @filter function returns true
        /// If no next version is found, return null.
        /// </summary>
        public static ObjVerEx GeNextLabeledVersion(this ObjVerEx obj, string label = null, Func<ObjVerEx, bool> filter = null)
        {
            // Same walk as GeNextVersion, but only labelled versions qualify; a null label accepts
            // any non-empty label.
            foreach (ObjVerEx ver in obj?.History?.Reverse() ?? new List<ObjVerEx>())
            {
                if (obj == null || ver == null)
                    return null;

                //is ver newer than object
                if (ver.Version <= obj.Version)
                    continue;

                //check for label
                if (!ver.HasVersionLabel(out string versionLabel) || (label != null && versionLabel != label))
                    continue;

                //check filter
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Get the first version Obj VER from OLD to NEW until @filter function returns true
        /// If no next version is found, return null.
        /// </summary>
        public static ObjVerEx GeFirstVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
        {
            // Starts at the oldest version, with no check against the current version, so a null
            // filter returns the first version.
            foreach (ObjVerEx ver in obj?.History?.Reverse() ?? new List<ObjVerEx>())
            {
                //check filter
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Get the first version Obj VER from OLD to NEW until @filter function returns true
        /// If no next version is found, return null.
        /// </summary>
        public static ObjVerEx GetFirstLabeledVersion(this ObjVerEx obj, string label = null, Func<ObjVerEx, bool> filter = null)
        {
            // The oldest version whose label matches; a null label accepts any labelled version.
            foreach (ObjVerEx ver in obj?.History?.Reverse() ?? new List<ObjVerEx>())
            {
                //check for label
                if (!ver.HasVersionLabel(out string versionLabel) || (label != null && versionLabel != label))
                    continue;

                //check filter
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Get the latest version Obj VER from NEW to OLD until @filter function returns true
        /// If no next version is found, return null.
        /// </summary>
        public static ObjVerEx GeLatestVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
        {
            // History is walked without reversing, newest first, so the first match is the most
            // recent.
            foreach (ObjVerEx ver in obj?.History ?? new List<ObjVerEx>())
            {
                //check filter
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }

        /// <summary>
        /// Get the first version Obj VER from NEW to OLD until @filter function returns true
        /// If no next version is found, return null.
        /// </summary>
        public static ObjVerEx GetLatestLabeledVersion(this ObjVerEx obj, string label = null, Func<ObjVerEx, bool> filter = null)
        {
            // Newest labelled version that passes the filter.
            foreach (ObjVerEx ver in obj?.History ?? new List<ObjVerEx>())
            {
                //check for label
                if (!ver.HasVersionLabel(out string versionLabel) || (label != null && versionLabel != label))
                    continue;

                //check filter
                if (filter == null || filter(ver))
                    return ver;
            }
            return null;
        }        

        #endregion

        #region VersionLabel
      

        /// <summary>
        /// Validates if the versions has a label set.
        /// If label is set, returns true. Otherwise false.
        /// </summary>
        public static bool HasVersionLabel(this ObjVerEx ver, out string label)
        {
            // An empty or missing label text counts as no label; the out value is still set.
            label = ver.GetPropertyText((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel);
            return !string.IsNullOrEmpty(label);
        }

        #endregion

        /// <summary>
        /// Validates if an Object Version contains a specific file
        /// </summary>
        public static bool VersionContainsFile(this ObjVerEx ver, ObjectFile file)
        {
            // Files are matched by ID only, so a file with the same ID in another version also
            // matches.
            IEnumerable<ObjectFile> objectFiles = ver.Vault.ObjectFileOperations.GetFiles(ver.ObjVer)?.Cast<ObjectFile>();
            return objectFiles?.Any(f => f.ID == file.ID) == true;
        }

        /// <summary>
        /// Validates if an Object Version contains any file
        /// </summary>
        public static bool VersionContainsFiles(this ObjVerEx ver)
        {
            IEnumerable<ObjectFile> objectFiles = ver.Vault.ObjectFileOperations.GetFiles(ver.ObjVer)?.Cast<ObjectFile>();
            return objectFiles?.Any() == true;
        }

        /// <summary>
        /// Creates a new Version Label property value
        /// </summary>
        public static PropertyValue CreateVersionLabel(this ObjVerEx objEx, string label)
        {
            // Without a property definition the value stays null, and the returned property value
            // is still built.
            PropertyDef versionLabelPropertyDef = objEx.Vault?.PropertyDefOperations?.GetPropertyDef((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel);
            TypedValue value = versionLabelPropertyDef == null
                ? null
                : ConvertFromNetType.ConvertTo(label, versionLabelPropertyDef.DataType, objEx.Vault, true, versionLabelPropertyDef.ValueList, -1, true, 60, -1, -1, ";", null, false);
            PropertyValue retVal = new PropertyValue()
            {
                PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel,
                Value = value
            };
            return retVal;
        }

        /// <summary>
        /// Validates if an Object Version contains a Version Label.
        /// Sets one if there is none.
        /// </summary>
        public static void TrySetLabel(this ObjVerEx obj)
        {
            string versionLabel = obj.GetPropertyText((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel);
            // Only an empty-string label is replaced; the new value is set on the object but not
            // saved here.
            if (versionLabel == "")
            {
                // If there is no label, we set the label as "Triggered by Extension Kit"

                PropertyValue newLabel = obj.CreateVersionLabel("Triggered by Extension Kit");
                obj.SetProperty(newLabel);
            }
            return;
        }
    }
}
