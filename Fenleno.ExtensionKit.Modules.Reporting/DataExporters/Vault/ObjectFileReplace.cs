/*
 * Overwrites the content of one existing file on an M-Files object with new data. Modify does
 * nothing when the vault, the new data or the candidate file list is missing or empty. Otherwise
 * it picks the first candidate whose name matches the wildcard and streams the data into that file
 * version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using MFilesAPI.Extensions;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Vault;

public class ObjectFileReplace : IObjectFileModifyAction
{
	private readonly ObjVerEx _obj;

	private readonly IEnumerable<ObjectFile>? _objFiles;
	private readonly Stream? _newFileData;
	private readonly string? _filenameWildcard;

	public ObjectFileReplace(ObjVerEx obj, IEnumerable<ObjectFile>? objFilesForModification, Stream? newFileData, string? filenameWildcard)
	{
		_obj = obj;
		_newFileData = newFileData;
		_objFiles = objFilesForModification;
		_filenameWildcard = filenameWildcard;
	}

	public void Modify()
	{
		MFilesAPI.Vault? vault = _obj?.Vault;
		if (vault is null)
			return;
		if (_newFileData is null)
			return;
		if (_objFiles is null)
			return;
		if (!_objFiles.Any())
			return;

		//Find files that match wildcard pattern
		ObjectFile? objFile = _objFiles.FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(_obj!, f, new[] { _filenameWildcard! }));
		// Only the first matching file is replaced; with no match nothing is written and the
		// exception goes to the caller.
		if (objFile is null)
			throw new System.Exception($"Wildcard '{_filenameWildcard}' did not find any file to update.");

		//Update file
		FileUploadStream fileUpdate = new FileUploadStream(objFile.FileVer, _obj.ObjID, _obj.Vault, true);
		try
		{
			//This stream should be disposed to actually commit the change (kind of annoying, but fine).
			fileUpdate.AutomaticallyCommitOnDisposal = true;
			// CopyTo starts at the stream's current position, so a caller that has already read
			// the data must rewind it first.
			_newFileData.CopyTo(fileUpdate);
		}
		finally
		{
			fileUpdate?.Dispose();
		}
	}
}
