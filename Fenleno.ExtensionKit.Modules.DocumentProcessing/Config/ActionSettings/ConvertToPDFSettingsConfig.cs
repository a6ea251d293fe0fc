using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    /// <summary>
    /// Setting for <see cref="Actions.ConvertToPDFAction"/>
    /// </summary>
    [DataContract]
    public class ConvertToPDFSettingsConfig: ActionSettingsConfig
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
            // Serialized as FilenameWildcards while FilenameWildcards itself is ignored, so only
            // this property round-trips through the saved configuration.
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
                // Null configuration becomes a new list holding only "*", so all files match; a
                // configured empty list is kept empty rather than defaulted.
                return FilenameWildcardsConfig ?? new List<string> { "*" };
            }
        }
    }
}
