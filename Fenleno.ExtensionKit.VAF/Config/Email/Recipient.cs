using MFiles.VAF.Configuration;

using MFilesAPI;


using System.Runtime.Serialization;



using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  /// <summary>
  /// E-Mail recipient.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  public class Recipient
  {
    /// <summary>
    /// Determines what <see cref="RecipientType"/> should we expect. (And which other property has a value.)
    /// </summary>
    [DataMember(Order = 1, Name = "RecipientType")]
    [JsonConfEditor(Label = "Recipient type", DefaultValue = RecipientType.Dynamic)]
    public RecipientType RecipientType { get; set; }

    /// <summary>
    /// If <see cref="RecipientType"/> is <see cref="ExtensionKit.VAF.Config.Email.RecipientType.User"/>,
    /// the user to whom send the e-mail, othwerise <c>null</c>.
    /// </summary>
    [DataMember(Order = 2, Name = "User")]
    [MFValueListItem(AllowEmpty = true, ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUsers)]
    [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'User' }")]
    public MFIdentifier User { get; set; }

    /// <summary>
    /// If <see cref="RecipientType"/> is <see cref="ExtensionKit.VAF.Config.Email.RecipientType.Group"/>,
    /// the user group to which send the e-mail, othwerise <c>null</c>.
    /// </summary>
    [DataMember(Order = 2, Name = "Group")]
    [MFValueListItem(AllowEmpty = true, ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups)]
    [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'RecipientType' && .value == 'Group' }")]
    public MFIdentifier Group { get; set; }

    /// <summary>
    /// If <see cref="RecipientType"/> is neither user nor group,
    /// a dynamic expression/text which expands to e-mail address of the receiver.
    /// </summary>
    [DataMember(Order = 1)]
    [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'RecipientType' && (.value == 'User' || .value == 'Group') }")]
    public string Value { get; set; }
  }

}
