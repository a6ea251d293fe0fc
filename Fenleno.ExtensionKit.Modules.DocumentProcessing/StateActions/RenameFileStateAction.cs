using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// Renames a matched file by changing only its title. The file content stream is passed through
    /// untouched.
    /// </summary>
    public class RenameFileStateAction : StateAction
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly RenameFileSettingsConfig _config;
        // Names already allocated by this action. Used to guarantee uniqueness when the
        // same name expression is produced multiple times.
        private readonly HashSet<string> _usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public RenameFileStateAction(
            Impersonation impersonation,
            RenameFileSettingsConfig config,
            IEnumerable<string> filenameWildcards,
            Configuration configuration)
            : base(impersonation, filenameWildcards, configuration)
        {
            _config = config;
        }

        protected override Stream ExecuteModifications(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            Stream file,
            out ObjectFile[] createdFiles,
            out string newTitle,
            out List<PropertyValue> propertyValues,
            ModifiedDocumentInfo docInfo)
        {
            // Out parameters must be assigned before any return, including the early exits below.
            createdFiles = Array.Empty<ObjectFile>();
            newTitle = null;
            propertyValues = null;

            if (obj == null || objFile == null)
                return file;

            var objVer = new ObjVerEx(vault, obj);

            // A missing NewName and a null expansion both become an empty string, so both end in
            // the skip below.
            var generated = _config.NewName?.ExpandTextSafe(objVer);
            if (generated == null)
                generated = string.Empty;

            // Reject whitespace-only names outright - applying them would either fail in M-Files
            // (invalid filename) or silently corrupt the document. Leaving the file unchanged is
            // safer than producing a bogus rename in that case.
            if (string.IsNullOrWhiteSpace(generated))
            {
                Log.Warn(
                    "Rename file action produced an empty name for file {File} on object {ObjVer}. Skipping rename.",
                    objFile.Title,
                    obj.TryGetObjVerString());
                return file;
            }

            // Combine the existing file name with the generated value according to the configured
            // application mode. The current name is sourced from the ObjectFile title.
            string combined;
            // The default branch handles Overwrite and also any enum value not listed here.
            switch (_config.ApplicationMode)
            {
                case RenameApplicationMode.Prefix:
                    combined = generated + objFile.Title;
                    break;
                case RenameApplicationMode.Suffix:
                    combined = objFile.Title + generated;
                    break;
                default:
                    // Overwrite - replace the entire file name.
                    combined = generated;
                    break;
            }

            // Make the name unique among the names already produced by this action.
            newTitle = EnsureUniqueName(combined);

            Log.Debug(
                "Renaming file '{OldName}' to '{NewName}' on object {ObjVer}.",
                objFile.Title,
                newTitle,
                obj.TryGetObjVerString());

            // The stream is returned as received. Only the title and the used-name set change.
            return file;
        }

        /// <summary>
        /// Returns <paramref name="baseName"/> if it is not already in use; otherwise appends the
        /// configured separator + an incrementing integer (starting at 1) until a free name is found.
        /// The chosen name is recorded internally so subsequent calls will not collide.
        /// </summary>
        private string EnsureUniqueName(string baseName)
        {
            // The first request for a name returns it unchanged. Later requests for the same name
            // get an index.
            if (!_usedNames.Contains(baseName))
            {
                _usedNames.Add(baseName);
                return baseName;
            }

            // Only null falls back to "_". An empty separator is kept, so a repeat of "Report"
            // becomes "Report1".
            var separator = _config.DuplicateIndexSeparator ?? "_";

            var index = 1;
            string candidate;
            do
            {
                // With separator "_", a third "Report" tries "Report_1", finds it taken and then
                // settles on "Report_2". A number that is already part of the base name is not
                // parsed. A repeat of "Report_1" becomes "Report_1_1".
                candidate = baseName + separator + index;
                index++;
            } while (_usedNames.Contains(candidate));

            _usedNames.Add(candidate);
            return candidate;
        }
    }
}
