/*
 * Converts the files of an object whose names match a wildcard to PDF in the vault and returns the
 * resulting version. It fetches the latest version and returns it unchanged when no matching file
 * has an extension other than pdf. Otherwise it checks the object out, converts each matching file
 * in turn and checks the object back in. A failed conversion is logged and skipped, so one bad
 * file does not stop the rest.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using Fenleno.ExtensionKit.VAF.Logging;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;
using Config = Fenleno.ExtensionKit.VAF.DocumentApproval.Config;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public class ConvertToPdfAction : Action
    {
        private readonly string _filenameWildcard;

        public string FilenameWildcard
        {
            get { return _filenameWildcard; }
        }

        public ConvertToPdfAction(string filenameWildcard, Config.Configuration config, Log log) : base(config, log)
        {
            _filenameWildcard = filenameWildcard;
        }

        public override ObjVer ExecuteAction(ObjID objID, Vault vault)
        {
            var objVerEx = ObjectHelpers.TryFetchLatestObjVerWithRetry(objID, vault, Config.Advanced.RetryInterval);
            if (objVerEx == null)
            {
                Log.Warning("Error fetching latest version for object {Obj}.", objID.UniqueObjectID());
                return null;
            }
            var files = objVerEx.Vault.ObjectFileOperations.GetFiles(objVerEx.ObjVer);
            // This query is deferred, so the wildcard test runs again for each Any call below and
            // for the loop, always over the files listed before checkout.
            var filesToConvert = files?.Cast<ObjectFile>().Where(f => FilenameWildcardMatches(objVerEx, f));

            // If no matching files, if empty, move on
            if (!filesToConvert.Any() || !filesToConvert.Any(f => f.Extension != "pdf"))
            {
                // Only an extension exactly equal to lower-case pdf counts as already converted,
                // and a list of only such files returns the current version without a checkout.
                Log.Verbose("There are no files to convert to PDF on object {Obj}.", objID?.UniqueObjectID());
                return objVerEx.ObjVer;
            }

            // Checkout object
            var objectVersion = vault.ObjectOperations.CheckOut(objVerEx.ObjID);
            // This starts as the checked-out version, so check-in still has a version if every
            // conversion fails. After that it holds the result of the last conversion that
            // succeeded.
            var updatedObjectVersion = objectVersion;

            // Execute conversion
            foreach (var file in filesToConvert)
            {
                try
                {
                    // Each call converts from the checked-out version, and every matching file is
                    // passed here, including files already in PDF.
                    updatedObjectVersion = vault.ObjectFileOperations.ConvertToPDF(objectVersion.ObjVer, file.ID, false,
                        true, false, true);
                    Log.Verbose("Converted file {FilenameAndGuid} to PDF on object {Obj}.", file.FilenameAndGuid(),
                        objID?.UniqueObjectID());
                }
                catch (Exception e)
                {
                    Log.Verbose(e, "Unable to convert to PDF file {FilenameAndGuid} on object {Obj}. ",
                        file?.FilenameAndGuid(), objID?.UniqueObjectID());
                }
            }

            // Checkin
            var checkinResult = vault.ObjectOperations.CheckIn(updatedObjectVersion.ObjVer);
            var resultVer = checkinResult == null ? null : checkinResult.ObjVer;

            Log.Information("Converted files on object {Obj} to PDF.", objID?.UniqueObjectID());
            return resultVer;
        }

        protected bool FilenameWildcardMatches(ObjVerEx obj, ObjectFile file) => file != null
            && Regex.IsMatch(file.GetNameForFileSystem(), 
            obj.ExpandPlaceholderText(FilenameWildcard, true, false).WildcardToRegex(), 
                RegexOptions.None, new TimeSpan(0, 0, 1, 0));
    }
}
