using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.UI.DocumentAction;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    /// <summary>
    /// Configuration for action: Convert to searchable PDF
    /// </summary>
    [DataContract]
    public class ConvertToSearchablePdfSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Filename wildcards used to select files from object on which this action will be executed.
        /// If empty, * is used by default - This means that it will search for all the files in multifile object whose title matches object title in one of previous versions.
        /// </summary>
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false,
            HelpText = "Filename wildcards used to select files from object on which action will be executed.\n" +
                       "If empty, * is used by default - This means that it will search for all the files in multifile object whose title matches object title in one of previous versions.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Raw filename wildcards, * if none are configured
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            // A null list and an empty list both yield the single wildcard "*", so callers always
            // get at least one pattern.
            get
            {
                if (FilenameWildcardsConfig != null)
                {
                    // DefaultIfEmpty turns an empty configured list into "*"; ToList materialises
                    // the result so repeated enumeration does not re-run the raw-text conversion.
                    return FilenameWildcardsConfig.ToRawTexts().DefaultIfEmpty("*").ToList();
                }
                
                return new List<string> { "*" };
            }
        }

        /// <summary>
        /// Filename wildcards expanded for the given object, * if none are configured
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
        {
            // Unlike the raw property, this expands placeholders against the given object, so the
            // patterns can differ per object.
            if (FilenameWildcardsConfig != null)
            {
                // If every configured entry expands to nothing, the result still falls back to "*"
                // rather than an empty list.
                return FilenameWildcardsConfig.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList();
            }

            return new List<string> { "*" };
        }

        /// <summary>
        /// Specifies conversion settings for this action
        /// </summary>
        [DataMember(Order = 11, Name = "ConversionSettings")]
        [JsonConfEditor(Label = "Conversion settings")]
        public ConvertToSearchablePdfConfig ConversionSettings { get; set; } = new ConvertToSearchablePdfConfig();
    }
}
