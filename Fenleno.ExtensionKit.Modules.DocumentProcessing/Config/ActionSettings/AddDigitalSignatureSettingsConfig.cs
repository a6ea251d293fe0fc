/*
 * Settings for an action that adds a digital signature to chosen files of an object. Files are
 * chosen by filename wildcards stored as placeholder texts. FilenameWildcards returns them
 * unexpanded, and GetFilenameWildcards expands them against a given object. Both fall back to the
 * single pattern "*" when the list is null or empty, so by default every file is selected.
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
    public class AddDigitalSignatureSettingsConfig : ActionSettingsConfig
    {
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            get
            {
                return FilenameWildcardsConfig != null
                    ? FilenameWildcardsConfig.ToRawTexts().DefaultIfEmpty("*").ToList()
                    : new List<string>() { "*" };
            }
        }

        /// <summary>
        /// Uses the same "*" fallback as FilenameWildcards, but each text is first expanded with
        /// the object's values through ExpandTextsSafe.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
        {
            return FilenameWildcardsConfig != null
                ? FilenameWildcardsConfig.ExpandTextsSafe(obj).DefaultIfEmpty("*").ToList()
                : new List<string>() { "*" };
        }

        [DataMember(Order = 11, Name = "DigitalSignature")]
        [JsonConfEditor(Label = "Digital signature")]
        public DigitalSignatureConfig DigitalSignature { get; set; } = new DigitalSignatureConfig();
    }
}
