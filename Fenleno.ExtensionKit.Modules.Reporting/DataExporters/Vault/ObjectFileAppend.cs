using System;
using System.IO;
using System.Linq;
using MFilesAPI;
using MFilesAPI.Extensions;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.Reporting.Exceptions;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Vault;

/// <summary>
/// Class for adding data as a new file to an object in M-Files.
/// </summary>
public class ObjectFileAppend: IObjectFileModifyAction
{
	private readonly ObjVerEx _obj;
	private readonly Stream? _fileData;
	private readonly string? _fileName;

	public ObjectFileAppend(ObjVerEx obj, Stream? fileData, string? fileName)
	{
		_obj = obj;
		_fileData = fileData;
		_fileName = fileName;
	}

	public void Modify()
	{
		MFilesAPI.Vault? vault = _obj?.Vault;
		if (vault == null)
			return;
		if (_fileData == null)
			return;
		// A missing vault or stream returns silently, but a name without a dot is a configuration
		// error and throws.
		if (string.IsNullOrWhiteSpace(_fileName) || !(_fileName?.Contains('.') ?? false))
			throw new ObjectFileAppendException("New file name not set in configuration.");
		//get name and extension from filename
		string name = _fileName.Substring(0, _fileName.LastIndexOf('.'));
		// Same split as for the rule settings: text after the last dot is the extension, e.g.
		// "a.b.pdf" gives "a.b" and "pdf".
		string ext = _fileName.Substring(_fileName.LastIndexOf('.') + 1);

		//If this is a single file object, convert it to a multi-file object
		if (_obj.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject).GetValue<bool>())
			_obj.Vault.ObjectOperations.SetSingleFileObject(_obj.ObjVer, false);

		//add the data as a new file to the object
		_obj.Vault.ObjectFileOperations.AddFile(_obj.ObjVer, _obj.Vault, name, ext, _fileData);
	}
}
