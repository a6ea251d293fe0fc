/*
 * Holds the configuration of a Word-writing action that inserts tables into a Word file. It
 * extends the shared action settings with a list of table entries, each edited as a child item.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class InsertTableSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// The list defaults to an empty list, so an action with no configured tables yields zero
        /// entries rather than null.
        /// </summary>
        [DataMember(Order = 10, Name = "InsertTables")]
        [JsonConfEditor(
            Label = "Insert Tables",
            ChildName = "Insert Table  Action",
            HelpText = "Defines tables which will be inserted in Word file.")]
        public IEnumerable<InsertTableActionConfig> InsertTables { get; set; } = new List<InsertTableActionConfig>();
    }
}
