namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common
{
	using System;
	using System.IO;
	using MFilesAPI;
	using Serilog;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

	/// <summary>
	/// Only passes PDF files through untouched; every other extension throws rather than
	/// converting.
	/// </summary>
	public class ConvertToPdfModification : BaseModification
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="config"></param>
		public ConvertToPdfModification(Configuration config) : base(config)
		{
			// noop.
		}

		/// <inheritdoc />
		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			// Normalised to lower case without the dot, so "A.PDF" matches the "pdf" case.
			var ext = new FileInfo(file).Extension.TrimStart('.').ToLower();

			switch (ext)
			{
				// If file is already in the wanted format, nothing to do.
				case "pdf":
					return file;
			}

			throw new NotSupportedException("Conversion of " + ext + " file to pdf is not supported.");
		}
	}
}
