/*
 * Base for modifications that work on MS Word files. Validate runs the base checks first, then
 * accepts a path only if its lower-cased form ends in "docx" or "doc", such as "report.doc", and
 * throws ArgumentException for anything else.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Docx
{
	using System;
	using MFilesAPI;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
	using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common;

	public abstract class BaseDocxModification : BaseModification
	{
		protected BaseDocxModification(Configuration config) : base(config)
		{

		}

		/// <inheritdoc />
		public override void Validate(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			base.Validate(vault, obj, objFile, file);

			if (file.ToLower().EndsWith("docx"))
			{
				return;
			}

			if (!file.ToLower().EndsWith("doc"))
			{
				throw new ArgumentException("File " + file + " is not a valid MS Word file.");
			}
		}
	}
}
