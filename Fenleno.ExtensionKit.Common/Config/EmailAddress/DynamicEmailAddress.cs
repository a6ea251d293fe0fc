/*
 * Configuration entry for one email recipient, where RecipientType drives which of the other
 * fields the configuration editor shows. The User field shows only for 'User', Group only for
 * 'Group', and the free-text Value shows for every other type, such as the default Dynamic.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.EmailAddress
{
    [DataContract]
    public class DynamicEmailAddress
    {

        [DataMember(Order = 1, Name = "RecipientType")]
        [JsonConfEditor(Label = "Type", DefaultValue = UserSource.Dynamic)]
        public UserSource RecipientType { get; set; }

        [DataMember(Order = 2, Name = "User")]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUsers, AllowEmpty = true)]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'User' }")]
        public MFIdentifier User { get; set; }

        [DataMember(Order = 2, Name = "Group")]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups, AllowEmpty = true)]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'Group' }")]
        public MFIdentifier Group { get; set; }

        /// <summary>
        /// Hidden exactly when RecipientType is User or Group, so it is the only recipient input
        /// for Dynamic and any other type.
        /// </summary>
        [DataMember(Order = 1, Name = "Value")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'RecipientType' && (.value == 'User' || .value == 'Group') }")]
        public string Value { get; set; }
    }
}
