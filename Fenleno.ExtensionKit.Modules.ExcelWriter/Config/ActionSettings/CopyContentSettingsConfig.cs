/*
 * Settings returned for the CopyContent file action: the list of copy definitions, each naming a
 * source and a target range or sheet.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings
{
    [DataContract]
    public class CopyContentSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Serialized under the key "CopyContents"; starts as an empty list, so an unconfigured
        /// action yields no entries rather than null.
        /// </summary>
        [DataMember(Order = 10, Name = "CopyContents")]
        [JsonConfEditor(Label = "CopyContents", ChildName = "CopyContent")]
        public IEnumerable<CopyContentConfig> CopyContent { get; set; } = new List<CopyContentConfig>();
    }
}
