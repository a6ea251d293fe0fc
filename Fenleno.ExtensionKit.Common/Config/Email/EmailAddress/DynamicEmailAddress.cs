/*
 * Lets a recipient be chosen as a vault user, a user group or a placeholder text value;
 * RecipientType decides which of the other fields the editor shows.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Placeholders.Config;

namespace Fenleno.ExtensionKit.Common.Config.Email.EmailAddress
{
    [DataContract]
    public class DynamicEmailAddress
    {
        [DataMember(Order = 1, Name = "RecipientType")]
        [JsonConfEditor(Label = "Type", DefaultValue = UserSource.Dynamic)]
        public UserSource RecipientType { get; set; }

        /// <summary>
        /// User and Group stay hidden until RecipientType matches, and both allow an empty pick, so
        /// code that reads them must handle an unset identifier.
        /// </summary>
        [DataMember(Order = 2, Name = "User")]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'User' }")]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUsers, AllowEmpty = true)]
        public MFIdentifier User { get; set; }

        [DataMember(Order = 2, Name = "Group")]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'Group' }")]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups, AllowEmpty = true)]
        public MFIdentifier Group { get; set; }

        /// <summary>
        /// Value is shown for every other recipient type, including the Dynamic default, and it is
        /// optional.
        /// </summary>
        [DataMember(Order = 1, Name = "Value")]
        [JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'RecipientType' && (.value == 'User' || .value == 'Group') }")]
        public EkPlaceholderText Value { get; set; }
    }
}
