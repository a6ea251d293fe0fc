/*
 * Overwrites the contents of one existing file on an object version with new data. Modify picks
 * the first file in the supplied list whose name matches the configured wildcard and streams the
 * new data into it. It returns without change when the object, vault, data or file list is missing
 * or the list is empty, and throws when no file matches.
 */
using MFiles.VAF.Common;

using MFilesAPI;
using MFilesAPI.Extensions;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters.Vault
{
    public class ObjectFileReplace: IObjectFileModifyAction
    {
        ObjVerEx _obj;
        IEnumerable<ObjectFile> _objFilesForModification;
        Stream _newFileData;
        string _filenameWildcard;

        public ObjectFileReplace(ObjVerEx obj, IEnumerable<ObjectFile> objFilesForModification, Stream newFileData, string filenameWildcard)
        {
            _obj = obj;
            _objFilesForModification = objFilesForModification;
            _newFileData = newFileData;
            _filenameWildcard = filenameWildcard;
        }

        public void Modify()
        {
            if (_obj?.Vault == null
                || _newFileData == null
                || _objFilesForModification == null
                || (!_objFilesForModification?.Any() ?? false))
                return;


            // Only the first matching file is replaced; any other files matching the wildcard stay
            // as they are.
            var fileToReplace = _objFilesForModification.FirstOrDefault(f => _obj.FilenameMatchesWildcard(f, new [] { _filenameWildcard}));
            if (fileToReplace == null)
                throw new System.Exception($"Wildcard '{_filenameWildcard}' did not find any file to update.");

            // The upload is committed when the stream is disposed at the end of the using block.
            // Data is copied from the source stream's current position, so only bytes after that
            // position are written.
            using (var uploadStream = new FileUploadStream(fileToReplace.FileVer, _obj.ObjID, _obj.Vault, true))
            {
                uploadStream.AutomaticallyCommitOnDisposal = true;

                _newFileData.CopyTo(uploadStream);
            }
        }
    }
}
