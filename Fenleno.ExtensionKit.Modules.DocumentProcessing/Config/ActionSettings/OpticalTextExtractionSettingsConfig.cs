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
    /// Configuration for action: Optical Text Recognition (OCR)
    /// </summary>
    [DataContract]
    public class OpticalTextExtractionSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Filename wildcards used to select files from object on which this action will be executed.
        /// </summary>
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false,
        HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Raw filename wildcards, * if none are configured
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            // A null or empty configured list gives "*", so at least one pattern is always
            // returned.
            get
            {
                if (FilenameWildcardsConfig != null)
                {
                    // ToList materialises the raw texts once; an empty result is replaced by "*".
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
            // Placeholders are expanded against the given object, so the patterns can differ from
            // the raw ones.
            if (FilenameWildcardsConfig != null)
            {
                // An empty expansion still falls back to "*" instead of matching nothing.
                return FilenameWildcardsConfig.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList();
            }

            return new List<string> { "*" };
        }

        /// <summary>
        /// List of configurations for optical text extractions
        /// </summary>
        [DataMember(Order = 11, Name = "OpticalTextExtractions")]
        [JsonConfEditor(Label = "OpticalTextExtractions", ChildName = "OpticalTextExtraction")]
        public IEnumerable<OpticalTextExtractionConfig> OpticalTextExtraction { get; set; } = new List<OpticalTextExtractionConfig>();
    }
}
