/*
 * Settings returned for the Cell file action: the list of cell definitions that action carries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings
{
    [DataContract]
    public class CellSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Serialized under the key "Cells"; starts as an empty list rather than null.
        /// </summary>
        [DataMember(Order = 10, Name = "Cells")]
        [JsonConfEditor(Label = "Cells", ChildName = "Cell")]
        public IEnumerable<CellConfig> Cell { get; set; } = new List<CellConfig>();
    }
}
