/*
 * Settings for a convert-to-PDF action: filename wildcards that choose which files of an object
 * are converted, and a switch that keeps DOC/DOCX comments out of the PDF. Wildcards are stored as
 * placeholder texts. FilenameWildcards reads them raw, and GetFilenameWildcards expands them for a
 * given object.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    [DataContract]
    public class ConvertToPdfSettingsConfig : ActionSettingsConfig
    {
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            get
            {
                // A null list and an empty list both become ["*"], so an action with no wildcards
                // configured matches every file.
                return FilenameWildcardsConfig != null
                    ? FilenameWildcardsConfig.ToRawTexts().DefaultIfEmpty("*").ToList()
                    : new List<string>() { "*" };
            }
        }

        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
        {
            return FilenameWildcardsConfig != null
                ? FilenameWildcardsConfig.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList()
                : new List<string>() { "*" };
        }

        /// <summary>
        /// When the value is absent from stored configuration it is false, the same as the editor
        /// default.
        /// </summary>
        [DataMember(Order = 4, Name = "HideDocxCommentsInPdf", IsRequired = false)]
        [JsonConfEditor(Label = "Hide DOC/DOCX comments in PDF", DefaultValue = false,
            HelpText = "If enabled, comments from DOC/DOCX will not be rendered in the output PDF.")]
        public bool HideDocxCommentsInPdf { get; set; }
    }
}
