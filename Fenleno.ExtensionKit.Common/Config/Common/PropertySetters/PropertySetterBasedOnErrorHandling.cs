/*
 * Pairs a property setter with a rule, taken from HttpResponseHandling, that decides when the
 * setter applies. Name is only an optional label for the setter. StaticProperty starts as a new
 * PropertySetterWithUpdateBehavior, so it is not null after construction unless something assigns
 * null to it.
 */
using MFiles.VAF.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class PropertySetterBasedOnErrorHandling
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Custom property setter label.")]
        public string Name { get; set; }

        /// <summary>
        /// The editor default is Always. Code reading this property sees whatever value was stored
        /// in the configuration.
        /// </summary>
        [DataMember(Order = 1, Name = "SetPropertyErrorHandling")]
        [JsonConfEditor(Label = "Set property based on error handling behaviour", DefaultValue = HttpResponseHandling.Always, HelpText = "Optional property setter based on error handling behaviour. - When set to Always it will try to set property no matter if any error occurred or not.- When set to OnSuccess it will set property only when there was no error.- When set to OnError it will set property only when there was an error.")]
        public HttpResponseHandling SetPropertyErrorHandling { get; set; }

        [DataMember(Order = 2, Name = "StaticProperty")]
        [JsonConfEditor(Label = "Static property", HelpText = "Can be either static or dynamic, referencing properties from source, vault search, specify search or reference objects.")]
        public PropertySetterWithUpdateBehavior StaticProperty { get; set; } = new PropertySetterWithUpdateBehavior();
    }
}
