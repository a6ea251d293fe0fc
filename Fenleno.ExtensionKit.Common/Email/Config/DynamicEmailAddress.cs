/*
 * Holds one configured e-mail recipient, serialized through DataContract and edited in the M-Files
 * configuration editor. RecipientType chooses which other member EmailAddressParser reads: Value
 * for Dynamic, User for User, Group for Group. The editor shows only the member that matches the
 * chosen type.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
	[DataContract]

    public class DynamicEmailAddress
	{
		#region Private properties

		private DynamicEmailAddressType DynamicEmailAddressTypeData;

		private MFIdentifier UserData;

		private MFIdentifier GroupData;

		#endregion

		#region Public properties

		[DataMember(Order = 1, Name = "RecipientType")]
        [JsonConfEditor(Label = "Type", DefaultValue = DynamicEmailAddressType.Dynamic)]
		public DynamicEmailAddressType RecipientType
		{
			get
			{
				return this.DynamicEmailAddressTypeData;
			}
			set
			{
				this.DynamicEmailAddressTypeData = value;
			}
		}

        /// <summary>
        /// Shown only for the User type; it may be left empty, and then it gives no address.
        /// </summary>
        [DataMember(Order = 2, Name = "User")]
        [MFValueListItem(ValueList = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser, AllowEmpty = true)]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'User' }")]
        public MFIdentifier User
		{
			get
			{
				return this.UserData;
			}
			set
			{
				this.UserData = value;
			}
		}

        /// <summary>
        /// Like User, it may be left empty, and a null Group yields no addresses.
        /// </summary>
        [DataMember(Order = 2, Name = "Group")]
        [MFValueListItem(ValueList = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup, AllowEmpty = true)]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'Group' }")]
        public MFIdentifier Group
		{
			get
			{
				return this.GroupData;
			}
			set
			{
				this.GroupData = value;
			}
		}

        /// <summary>
        /// Read as ';'-separated text. When an object is given, each part may also be a property
        /// path or placeholder resolved against it. The HideWhen rule hides this field when the
        /// type is User or Group.
        /// </summary>
        [DataMember(Order = 1, Name = "Value")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'RecipientType' && (.value == 'User' || .value == 'Group') }")]
        public string Value { set; get; }

		#endregion
	}

    public enum DynamicEmailAddressType
    {
        /// <summary>
        /// Dynamic is the default, so a new recipient starts out as free text in Value.
        /// </summary>
        Dynamic,
        User,
        Group
    }
}
