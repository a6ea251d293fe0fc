/*
 * Extends the shared integration settings with the extension method's name and input text; both
 * are required in the editor, which uses its placeholder-text editor for them.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.ExtensionMethods
{
    [DataContract]
    public class ExtensionMethodSettings : IntegrationSettings
    {
        [DataMember(Order = 10, Name = "Name")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = true, Label = "Name", HelpText = "Extension method name.")]
        public string Name { get; set; }

        [DataMember(Order = 11, Name = "Input")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = true, Label = "Input", HelpText = "Extension method input.")]
        public string Input { get; set; }
    }
}
