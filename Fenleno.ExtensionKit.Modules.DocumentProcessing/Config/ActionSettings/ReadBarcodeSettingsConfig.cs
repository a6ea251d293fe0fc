using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    /// <summary>
    /// Only the FilenameWildcards property is ignored, so the raw FilenameWildcardsConfig is what
    /// is saved and loaded for barcode reading.
    /// </summary>
    [DataContract]
    public class ReadBarcodeSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Filename wildcards [*].
        /// </summary>
        /// <example>
        /// <list type="bullet">
        /// <item>
        /// <c>*.pdf</c>
        /// </item>
        /// <item>
        /// <c>file-0?.docx</c>
        /// </item>
        /// <item>
        /// <c>[abc]*[abc].xlsx</c>
        /// </item>
        /// </list>
        /// </example>
        [DataMember(Order = 3, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcardsConfig
        {
            get;
            set;
        }

        /// <summary>
        /// Filename wildcards used by VAF.Config.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards
        {
            get
            {
                // A missing wildcard setting becomes a new list holding only "*", so every file on
                // the object is read for barcodes; an empty configured list selects none.
                return FilenameWildcardsConfig ?? new List<string> { "*" };
            }
        }

        /// <summary>
        /// <see cref="ReadBarcodeConfig"/>
        /// </summary>
        [DataMember(Order = 11, Name = "Barcodes")]
        [JsonConfEditor(Label = "Barcodes", ChildName = "Barcode")]
        public IEnumerable<ReadBarcodeConfig> Barcode { get; set; } = new List<ReadBarcodeConfig>();

        /// <summary>
        /// The wildcards with their placeholders expanded on the given object.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
            => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(FilenameWildcards, w => obj?.ExpandPlaceholderText(w) ?? w));
    }
}
