using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    /// <summary>
    /// Settings for AddWatermarkAction
    /// </summary>
    [DataContract]
    public class AddWatermarkSettingsConfig: ActionSettingsConfig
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
                // A missing setting falls back to a fresh single-entry list holding "*", so every
                // file on the object matches; an explicitly empty list is returned as is and is
                // not replaced.
                return FilenameWildcardsConfig ?? new List<string> { "*" };
            }
        }

        /// <summary>
        /// Remove any existing watermark of signature.
        /// </summary>
        [DataMember(Order = 10, Name = "RemoveAnyExistingWatermarkOrSignature")]
        [JsonConfEditor(Label = "Remove any existing watermark or signature", DefaultValue = false)]
        public bool FromOriginal
        {
            // Stored under the name RemoveAnyExistingWatermarkOrSignature, so renaming this
            // property does not change the saved configuration, but changing the DataMember name
            // would.
            get;
            set;
        }


        /// <summary>
        /// <see cref="WatermarkConfig"/>
        /// </summary>
        [DataMember(Order = 11, Name = "Watermarks")]
        [JsonConfEditor(Label = "Watermarks", ChildName = "Watermark")]
        public IEnumerable<WatermarkConfig> Watermark { get; set; } = new List<WatermarkConfig>();

        /// <summary>
        /// The wildcards with their placeholders expanded on the given object.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx obj)
            => System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(FilenameWildcards, w => obj?.ExpandPlaceholderText(w) ?? w));
    }
}
