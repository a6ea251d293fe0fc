/*
 * Adds the given stream as a new file on an object version in the vault, splitting the configured
 * file name at its last dot into a name and an extension. Modify does nothing when the object, its
 * vault or the data is missing.
 */
using System.IO;
using System.Linq;

using MFiles.VAF.Common;

using MFilesAPI.Extensions;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters.Vault
{
    public class ObjectFileAppend: IObjectFileModifyAction
    {
        ObjVerEx _obj;
        Stream _fileData;
        string _fileName;

        public ObjectFileAppend(ObjVerEx obj, Stream fileData, string fileName)
        {
            _obj = obj;
            _fileData = fileData;
            _fileName = fileName;
        }

        public void Modify()
        {
            if (_obj?.Vault == null
                || _fileData == null)
                return;

            // A name without a dot is rejected because no extension could be derived from it.
            if (string.IsNullOrWhiteSpace( _fileName) || !_fileName.Contains('.'))
                throw new System.Exception("New file name not set in configuration.");


            // For example, "sales.summary.html" gives name "sales.summary" and extension "html";
            // "report." gives an empty extension.
            string filename = _fileName.Substring(0, _fileName.LastIndexOf('.'));
            string extension = _fileName.Substring(_fileName.LastIndexOf('.')+1);

            _obj.Vault.ObjectFileOperations.AddFile(_obj.ObjVer, _obj.Vault, filename, extension, _fileData);
        }
    }
}
