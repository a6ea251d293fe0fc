/*
 * Holds the configuration of a Word-writing action that fills Word bookmarks with fixed text or
 * M-Files property values. It extends the shared action settings with a list of value entries,
 * which the editor shows as repeatable children.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class InsertMFilesValuesSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// The list starts empty, so code that walks it can skip a null check when no entries are
        /// configured.
        /// </summary>
        [DataMember(Order = 10, Name = "InsertMFilesValues")]
        [JsonConfEditor(
            Label = "Insert M-Files Values",
            ChildName = "Insert M-Files Values Action",
            HelpText = "Defines values from M-Files that will be inserted into Word file.")]
        public IEnumerable<InsertMFilesValuesConfig> InsertMFilesValues { get; set; } = new List<InsertMFilesValuesConfig>();
    }
}
