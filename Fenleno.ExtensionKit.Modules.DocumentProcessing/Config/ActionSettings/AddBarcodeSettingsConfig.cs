/*
 * Holds the settings for an action that adds barcodes: which files on an object to process, and
 * the list of barcode definitions to apply to them. When no wildcards are configured, a single "*"
 * is used in their place. GetFilenameWildcards builds its result from FilenameWildcards, so the
 * same fallback applies there, and it expands placeholders against a given object.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    [DataContract]
    public class AddBarcodeSettingsConfig : ActionSettingsConfig
    {
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcardsConfig { get; set; } = null;
        /// <summary>
        /// Computed on each read and never serialized, so a null configured list yields a new
        /// one-item list of "*". An empty configured list is returned as is and is not replaced by
        /// the default.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards => FilenameWildcardsConfig ?? new List<string> { "*" };
        /// <summary>
        /// Starts as an empty list, so code that enumerates it without a null check works when no
        /// barcodes are configured.
        /// </summary>
        [DataMember(Order = 11, Name = "Barcodes")]
        [JsonConfEditor(Label = "Barcodes", ChildName = "Barcode")]
        public IEnumerable<BarcodeConfig> Barcode { get; set; } = new List<BarcodeConfig>();

        /// <summary>
        /// The wildcards with their placeholders expanded on the given object.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
            => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(FilenameWildcards, w => obj?.ExpandPlaceholderText(w) ?? w));
    }
}
