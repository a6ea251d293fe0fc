/*
 * Data contracts for one configured email notification: To, CC and BCC recipient lists, subject
 * and body templates with placeholders, the body type, and where dynamic expressions take their
 * values from. The JsonConfEditor attributes shape the M-Files configuration editor. Recipient
 * shows a user picker, a group picker or a free-text value, depending on its RecipientType.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.Serialization;

using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.EmailNotifications.Config
{
    [DataContract()]
    public class EmailNotification
    {
        /// <summary>
        /// The explicit Name values fix the serialized keys, so stored configuration keeps loading
        /// even if a property is renamed.
        /// </summary>
        [DataMember( Order = 0, Name = "ValueFrom" )]
        [JsonConfEditor(Label = "Values from", IsRequired = false, DefaultValue = Fenleno.ExtensionKit.VAF.Common.Config.ValueFrom.Source, HelpText = "Whether to expand dynamic expressions in subject, body and recipients' addresses from trigger source or from vault search.")]
        public Fenleno.ExtensionKit.VAF.Common.Config.ValueFrom ValueFrom { get; set; }

        [DataMember( Order = 1, Name = "ToRecipients" )]
        [JsonConfEditor(Label = "To")]
        public IEnumerable<Recipient> To { get; set; }

        [DataMember( Order = 2, Name = "CcRecipients" )]
        [JsonConfEditor(Label = "CC")]
        public IEnumerable<Recipient> Cc { get; set; }

        [DataMember( Order = 3, Name = "BccRecipients" )]
        [JsonConfEditor(Label = "BCC")]
        public IEnumerable<Recipient> Bcc { get; set; }

        [DataMember( Order = 4 )]
        [JsonConfEditor( TypeEditor = "placeholderText", IsRequired = true )]
        public string Subject { get; set; }

        [DataMember( Order = 5 )]
        [JsonConfEditor( TypeEditor = "placeholderText", IsRequired = true )]
        public string Body { get; set; }

        /// <summary>
        /// The editor default is given as text, so it must match an EmailBodyType member name.
        /// </summary>
        [DataMember( Order = 6 )]
        [JsonConfEditor( DefaultValue = "Plaintext", IsRequired = false )]
        public EmailBodyType BodyType { get; set; }
    }

    [DataContract()]
    public class Recipient
    {
        /// <summary>
        /// The ShowWhen and HideWhen expressions on the sibling fields compare against this value
        /// by its name, 'User' or 'Group'.
        /// </summary>
        [DataMember( Order = 1, Name = "RecipientType" )]
        [JsonConfEditor( Label = "Recipient type", DefaultValue = RecipientType.Dynamic )]
        public RecipientType RecipientType { get; set; }

        /// <summary>
        /// User and Group share Order 2, and each stays hidden unless RecipientType matches it.
        /// AllowEmpty lets either stay unset.
        /// </summary>
        [DataMember( Order = 2, Name = "User" )]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUsers, AllowEmpty = true)]
        [JsonConfEditor(
            Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'User' }" )]
        public MFIdentifier User { get; set; }

        [DataMember( Order = 2, Name = "Group" )]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups, AllowEmpty = true)]
        [JsonConfEditor(
            Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'Group' }" )]
        public MFIdentifier Group { get; set; }

        /// <summary>
        /// Value is hidden only for User and Group, so it shows for every other type, including the
        /// default Dynamic.
        /// </summary>
        [DataMember( Order = 1 )]
        [JsonConfEditor( TypeEditor = "placeholderText", IsRequired = false, Hidden = false,
            HideWhen = ".parent._children{.key == 'RecipientType' && (.value == 'User' || .value == 'Group') }" )]
        public string Value { get; set; }
    }
}
