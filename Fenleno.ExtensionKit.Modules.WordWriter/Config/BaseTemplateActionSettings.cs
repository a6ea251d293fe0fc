/*
 * Defines a data-contract settings class with one member, the Template that picks the object whose
 * file serves as a template; it is serialized under the name Template and the configuration editor
 * marks it optional.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config
{
    [DataContract]
    public class BaseTemplateActionSettings 
    {
        [DataMember(Order = 1, Name ="Template")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Template",
            HelpText = "Defines how the template object and its file are selected. \nSelected object provides the file used as a template."
            )]
        public Template Template { get; set; }
    }
}
