using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Email body configuration class
    /// </summary>
    [DataContract]
    public class EmailBody
    {
        /// <summary>
        /// Gets or sets body string
        /// </summary>
        [DataMember(Order = 1, Name = nameof(Body))]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            IsRequired = false)]
        public virtual string Body { get; set; }

        /// <summary>
        /// Gets or sets type
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Type))]
        [JsonConfEditor(
            DefaultValue = "Static",
            IsRequired = false,
            HelpText = "Choose type of the body field:\n" +
                       " - Static: Is used by default for all notifications.\n" +
                       " - Dynamic: Is used only for digest notifications, when Email type 'SingleEmail' is choosen, " +
                       "so that you can construct your body with values from multiple objects.")]
        public virtual Type Type { get; set; }

        /// <summary>
        /// Gets or sets body type (HTML or Plaintext)
        /// </summary>
        [DataMember(Order = 3, Name = nameof(BodyType))]
        [JsonConfEditor(
            DefaultValue = "Plaintext",
            IsRequired = false)]
        public virtual EmailBodyType BodyType { get; set; }
    }
}
