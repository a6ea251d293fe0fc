/*
 * Holds the configuration of a Word-writing action that inserts Excel sheets into a Word file. It
 * extends the shared action settings with a list of sheet entries, which the configuration editor
 * shows as repeatable child items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertExcelObject;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class InsertExcelObjectSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// The stored JSON key is InsertExcelSheets, but the C# property is named InsertImages, so
        /// code that reads the sheet list must use InsertImages. The list starts empty rather than
        /// null when nothing is configured.
        /// </summary>
        [DataMember(Order = 10, Name = "InsertExcelSheets")]
        [JsonConfEditor(
            Label = "Insert Excel Sheets",
            ChildName = "Insert Excel Sheet  Action",
            HelpText = "Defines Excel sheets which will be inserted in Word file.")]
        public IEnumerable<InsertExcelSheetConfig> InsertImages { get; set; } = new List<InsertExcelSheetConfig>();
    }
}
