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
    /// Configuration for action: Restore Document(s) from rasterized/searchable PDF
    /// </summary>
    [DataContract]
    public class RestoreFromPdfSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Original file needs to match any of the specified wildcards in order for action to be executed on it.
        /// </summary>
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false,
        HelpText = "Original file needs to match any of the specified wildcards in order for action to be executed on it.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Raw filename wildcards, * if none are configured
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            // A null or empty configured list gives "*", so every original file matches by
            // default.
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
    }
}
