/*
 * Base for modifications that accept only PDF files. Validate runs the base checks first, then
 * throws ArgumentException unless the lower-cased path ends in "pdf".
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Pdf
{
	using System;
	using MFilesAPI;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
	using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common;

	public abstract class BasePdfModification : BaseModification
	{
		protected BasePdfModification(Configuration config) : base(config)
		{
			// noop.
		}

		/// <inheritdoc />
		public override void Validate(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			base.Validate(vault, obj, objFile, file);

			if (!file.ToLower().EndsWith("pdf"))
			{
				throw new ArgumentException("File " + file + " is not a pdf file.");
			}
		}
	}
}
