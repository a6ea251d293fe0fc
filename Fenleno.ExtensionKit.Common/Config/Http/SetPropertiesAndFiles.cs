/*
 * Groups the property setters and file outputs that are applied to an object from an HTTP
 * response, plus a hidden flag for converting the object to a single-file document. The DataMember
 * names, not the C# property names, are the keys stored in configuration. ResultProperties is
 * therefore read from SetProperties, and ResultFiles from SaveFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    [DataContract]
    public class SetPropertiesAndFiles
    {
        /// <summary>
        /// A newly constructed instance starts with an empty list here, and in ResultFiles, rather
        /// than null.
        /// </summary>
        [DataMember(Order = 1, Name = "SetProperties")]
        [JsonConfEditor(
            Label = "Set properties",
            HelpText = "Set static properties or from HTTP response.")]
        public IEnumerable< TargetProperty> ResultProperties { get; set; } = new List< TargetProperty>();

        [DataMember(Order = 2, Name = "SaveFiles")]
        [JsonConfEditor(
            Label = "Set files",
            HelpText = "Set files from HTTP response.")]
        public IEnumerable< File> ResultFiles { get; set; } = new List< File>();

        /// <summary>
        /// Hidden by default; the editor shows it only while the sibling SaveFiles entry holds a
        /// non-null value.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(ConvertToSfd))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Convert object to single-file document",
            DefaultValue = false,
            HelpText = "Convert document type object to single-file document. \nWhen set to true, the object will be converted to single-file document if it contains only one file.",
            Hidden = true,
            ShowWhen = @".parent{._children{.key == 'SaveFiles' && .value != 'null' }}")]
        public bool ConvertToSfd { get; set; }

    }
}
