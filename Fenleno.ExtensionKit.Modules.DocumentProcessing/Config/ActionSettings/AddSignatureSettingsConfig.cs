/*
 * Holds the settings for an action that adds signatures: which files to sign, whether to strip
 * existing marks first, and the signature definitions to apply. Unset wildcards fall back to "*".
 * GetFilenameWildcards expands placeholders in each wildcard against a given object, falling back
 * to the raw wildcard when the object or the expansion result is null, and returns a list built at
 * the time of the call.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Image;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    [DataContract]
    public class AddSignatureSettingsConfig : ActionSettingsConfig
    {
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcardsConfig { get; set; } = null;
        /// <summary>
        /// Excluded from serialization. A null configured list becomes a fresh "*" list, while an
        /// empty list is kept empty.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards => FilenameWildcardsConfig ?? new List<string> { "*" };

        #region Signature
        /// <summary>
        /// Serialized under the name RemoveAnyExistingWatermarkOrSignature even though the property
        /// is called FromOriginal; renaming either one changes how stored configurations bind.
        /// </summary>
        [DataMember(Order = 10, Name = "RemoveAnyExistingWatermarkOrSignature")]
        [JsonConfEditor(Label = "Remove any existing watermark or signature", DefaultValue = false)]
        public bool FromOriginal { get; set; } = false;

        /// <summary>
        /// Starts empty, so enumerating it is safe when no signatures are configured.
        /// </summary>
        [DataMember(Order = 11, Name = "Signatures")]
        [JsonConfEditor(Label = "Signatures", ChildName = "Signature")]
        public IEnumerable<SignatureConfig> Signature { get; set; } = new List<SignatureConfig>();
        #endregion

        /// <summary>
        /// The wildcards with their placeholders expanded on the given object.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
            => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(FilenameWildcards, w => obj?.ExpandPlaceholderText(w) ?? w));
    }
}
