/*
 * Base for modifications that accept only Word files. Validation runs the shared checks first,
 * then rejects paths that do not end in "docx" or "doc".
 */
using MFiles.VAF.Extensions;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    /// <summary>
    /// Abstract class restricting file modification to MS Word files only.
    /// </summary>
    public abstract class BaseDocxModification : BaseModification
    {
        protected BaseDocxModification(Configuration config)
            : base(config)
        {
        }

        public override void Validate(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            base.Validate(vault, obj, objFile, file);

            // Lowercasing makes the check case-insensitive, so "REPORT.DOCX" passes. Only the
            // ending of the path is checked, not the file's content.
            if (!(file.ToLower().EndsWith("docx") || file.ToLower().EndsWith("doc")))
                throw new ArgumentException($"File {file} is not a valid MS Word file.");
        }
    }
}
