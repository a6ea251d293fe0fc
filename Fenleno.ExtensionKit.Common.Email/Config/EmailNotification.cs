using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Email notification configuration class
    /// </summary>
    [DataContract]
    public class EmailNotification : EmailMessage
    {
        /// <summary>
        /// Gets or sets from value origin (source vs vault query)
        /// </summary>
        [DataMember(Order = 0, Name = nameof(ValueFrom))]
        [JsonConfEditor(Label = "Values from", IsRequired = false, DefaultValue = ValueFrom.TriggerSource, HelpText = "Whether to expand dynamic expressions in subject, body and recipients' addresses from trigger source or from vault search.")]
        public ValueFrom ValueFrom { get; set; }
    }
}
