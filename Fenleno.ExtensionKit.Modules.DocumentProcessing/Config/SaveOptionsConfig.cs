/*
 * Options for where the pieces of a split document are saved and how each piece is named.
 * GetFileName builds the name of one piece. A plain template, or the source file title, gets the
 * piece number appended. If the template uses at least one configured parameter, each parameter
 * name in it is instead replaced by a value taken from an expression, a source property, or the
 * source file and piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    public class SaveOptionsConfig
    {
        /// <summary>
        /// Choosing SaveToSource hides the Save As Object options in the editor.
        /// </summary>
        [DataMember(Order = 1, Name = "SaveMode", IsRequired = false)]
        [JsonConfEditor(Label = "Save mode", DefaultValue = SaveMode.SaveAsObjects, IsRequired = false, HelpText = "Specifies where the resulting documents should be saved: as new objects or added to the source object.")]
        public SaveMode SaveMode { get; set; }


        [DataMember(Order = 2, Name = "SaveAsObjects", IsRequired = false)]
        [JsonConfEditor(Label = "Save As Object options", Hidden = false, IsRequired = false, HideWhen =".parent{ ._children{ .key == 'SaveMode' && .value == 'SaveToSource' } }", HelpText ="Configuration options for saving as objects. Type and Class will be set from Source if not set explicitly. Name or Title will be set from File name if not set explicitly.")]
        public SaveAsObjectOptionConfig SaveAsObjects { get; set; } = new SaveAsObjectOptionConfig();


        [DataMember(Order = 3, Name = "FileNameParameters")]
        [JsonConfEditor(Label = "File name parameters", ChildName = "Parameter", HelpText = "File name parameters to be used for the resulting document naming. Name should be used in FileNameTemplate as is, and will be replaced with the resolved parameter value.If no parameters are set, default FileName will be SourceFileName-Iterator (ex. OriginalDocumentName-1)")]
        public IEnumerable<FileNameParameter> FileNameParameters { get; set; }


        [DataMember(Order = 4, Name = "FileNameTemplate", IsRequired = true)]
        [JsonConfEditor(Label = "File name template", IsRequired = true, HelpText = "File name template to be used for the resulting document name. Should reference parameters from FileNameParameters. If FileNameParameters are not set, default FileName will be template-Iterator (ex. if FileNameTemplate is 'SplitDocument' name will be SplitDocument-1)")]
        public string FileNameTemplate { get; set; }

        public string GetFileName(ObjVerEx objVerEx, ObjectFile objectFile, SplitDocument document)
        {
            // A template "Invoice" with no matching parameter gives "Invoice-3" for the third
            // piece, and a blank template gives the source file title, such as "Scan-3". A
            // template that names any parameter goes to resolution, and then no number is appended
            // unless the template carries an Iterator parameter.
            if (FileNameParameters == null || !FileNameParameters.Any(fp => FileNameTemplate.Contains(fp.NameRaw)))
            {
                return !string.IsNullOrWhiteSpace(FileNameTemplate)
                    ? $"{FileNameTemplate}-{document.DocumentNumber}"
                    : $"{objectFile.Title}-{document.DocumentNumber}";
            }

            return ResolveFileNameParameters(objVerEx, objectFile, FileNameTemplate, document);
        }

        /// <summary>
        /// Parameters are applied in list order to the running template. For example, "Part_%s%",
        /// with %s% set to StartPage and a piece starting on page 4, gives "Part_4".
        /// </summary>
        private string ResolveFileNameParameters(ObjVerEx objVerEx, ObjectFile objectFile, string template, SplitDocument document)
        {

            foreach (var fileNameParam in this.FileNameParameters)
            {
                var parameterNameRaw = fileNameParam?.NameRaw;


                if (!string.IsNullOrWhiteSpace(parameterNameRaw) &&
                    TryResolveFileNameParameter(objVerEx, objectFile, fileNameParam, document, out string parameterValueResolved))
                {
                    // Replace changes every occurrence. A parameter that fails to resolve is left
                    // in the name as literal text.
                    template = template.Replace(parameterNameRaw, parameterValueResolved);
                }
            }

            return template;
        }

        /// <summary>
        /// Returns false for unknown parameter types, unknown source-file types and any exception,
        /// so one bad parameter does not stop the naming.
        /// </summary>
        private bool TryResolveFileNameParameter(ObjVerEx objVerEx, ObjectFile objectFile, FileNameParameter parameter, SplitDocument document, out string value)
        {
            // Ensures the out value is set on every return path.
            value = string.Empty;

            try
            {
                switch (parameter.ParameterType)
                {
                    case SplitFileNameParameterType.Expression:
                        value = parameter.DynamicExpression.ExpandTextSafe(objVerEx);
                        break;
                    case SplitFileNameParameterType.Property:
                        // If GetValue returns null, ToString throws, and the catch below turns
                        // that into false.
                        value = parameter.DynamicProperty.GetValue(objVerEx).ToString();
                        break;
                    case SplitFileNameParameterType.FromSourceFile:
                        switch (parameter.FileParameterType)
                        {
                            case SourceFileParameterType.Filename:
                                value = objectFile.Title;
                                break;
                            case SourceFileParameterType.StartPage:
                                value = document.StartPage.ToString();
                                break;
                            case SourceFileParameterType.EndPage:
                                value = document.EndPage.ToString();
                                break;
                            case SourceFileParameterType.Iterator:
                                // Iterator is the piece's DocumentNumber, the same number that
                                // plain naming appends.
                                value = document.DocumentNumber.ToString();
                                break;
                            default:
                                return false;
                        }
                        break;
                    default:
                        return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
