/*
 * Holds the configuration of a Word-writing action that inserts images into a Word file. It
 * extends the shared action settings with a list of image entries, each edited as an "Insert Image
 * Action" child.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertImage;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings
{
    [DataContract]
    public class InsertImageSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// The list starts empty rather than null, so an action with no configured images
        /// deserializes to zero entries.
        /// </summary>
        [DataMember(Order = 10, Name = "InsertImages")]
        [JsonConfEditor(
            Label = "Insert Images",
            ChildName = "Insert Image Action",
            HelpText = "Defines images which will be inserted in Word file.")]
        public IEnumerable<InsertImageConfig> InsertImages { get; set; } = new List<InsertImageConfig>();
    }
}
