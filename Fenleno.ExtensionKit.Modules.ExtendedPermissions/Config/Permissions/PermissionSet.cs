/*
 * Describes one permission action for extended-permissions rules: which object it targets (the
 * trigger source, or vault search results built from static and dynamic filters, a sort and an
 * optional source exclusion), which versions, how existing permissions change, whose access entry
 * is touched and which read, edit, delete and change-permission rights apply. ShowWhen and
 * HideWhen expressions compare sibling fields by their stored key and enum value name, so fields
 * appear only when earlier choices need them. At run time GroupOrUserId turns the chosen user
 * source into a numeric id plus a group flag.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using MFilesAPI;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using System;

namespace Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Permissions
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(PermissionSet))]
    public class PermissionSet
    {
        /// <summary>
        /// Choosing Specify reveals the four search fields below, whose ShowWhen expressions test
        /// this key and that enum name as strings.
        /// </summary>
        [DataMember(Name = nameof(SetPermissionsOn), Order = 1)]
        [JsonConfEditor(Label = "Set permissions on", DefaultValue = ValueFromExt.Source, HelpText = "Object to set permissions on. Permission can be set on source object, object in vault search or object in specified vault search.")]
        public ValueFromExt SetPermissionsOn { get; set; }

        /// <summary>
        /// Stored as VaultSearchFilters rather than the property name, so the property can be
        /// renamed freely but changing the Name string breaks reading existing configuration.
        /// </summary>
        [DataMember(Name = "VaultSearchFilters", Order = 2)]
        [JsonConfEditor(
            IsRequired = false, ChildName = "Static search filter", Label = "Static search filters for Value from",
            HelpText = "Static vault search filters. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true, ShowWhen = ".parent{ " +
                " ._children{ .key == 'SetPermissionsOn' && .value == 'Specify' }}"
        )]
        public IEnumerable<Filter> StaticVaultSearchFilters { get; set; }

        /// <summary>
        /// Per the help text, when no static filters are set these must include a target class
        /// condition.
        /// </summary>
        [DataMember(Name = "DynamicVaultSearchFilters", Order = 3)]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, ChildName = "Dynamic search filter", Label = "Dynamic search filters for Value from",
             HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied). " +
            "\nIf static search filters are not set, then it is mandatory to include target class condition in dynamic search filters.",
            Hidden = true, ShowWhen = ".parent{ " +
                " ._children{ .key == 'SetPermissionsOn' && .value == 'Specify' }}")]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get; set; }

        [DataMember(Name = nameof(SpecifySearchSort), Order = 4)]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.", Hidden = true, ShowWhen = ".parent{ " +
                " ._children{ .key == 'SetPermissionsOn' && .value == 'Specify' }}")]
        public VaultSearchSort SpecifySearchSort { get; set; }

        /// <summary>
        /// Only offered alongside Specify.
        /// </summary>
        [DataMember(Name = nameof(ExcludeSourceFromVaultSearchResults), Order = 5)]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Exclude source from search results",
            HelpText = "Whether to exclude source object from vault search results.",
            Hidden = true, ShowWhen = ".parent{ " +
                " ._children{ .key == 'SetPermissionsOn' && .value == 'Specify' }}")]
        public bool ExcludeSourceFromVaultSearchResults { get; set; }

        /// <summary>
        /// The editor default is LookIn.LatestObjVersion, not a PermissionSetVersion member, so the value
        /// picked up depends on how the two enums line up.
        /// </summary>
        [DataMember(Name = nameof(SetPermissionVersion), Order = 6)]
        [JsonConfEditor(Label = "Set permissions on version", DefaultValue = LookIn.LatestObjVersion, HelpText = "Whether source object must match the specified conditions in current version, all previous versions or all versions.")]
        public PermissionSetVersion SetPermissionVersion { get; set; }

        /// <summary>
        /// The stored key ModifyPermissionMode differs from the property name, and later HideWhen
        /// expressions test that key and the enum names Delete and DisableAutoPermissions as
        /// strings, so all must change together.
        /// </summary>
        [DataMember(Name = "ModifyPermissionMode", Order = 7)]
        [JsonConfEditor(Label = "Modify permissions mode", DefaultValue = PermissionSetMode.Append,
            HelpText = "Choose action with permissions: " +
            "\nAppend - add permission to already existing permissions" +
            "\nOverwrite - overwrite permissions on object and append permission in the configuration" +
            "\nDelete - delete existing permission on object" +
            "\nDisableAutoPermissions - disables automatic permissions on the object. NOTE: turning off automatic permissions must be enabled.")]
        public PermissionSetMode SetPermissionMode { get; set; }

        /// <summary>
        /// Picks which of User, Group or Value GroupOrUserId reads; the whole identity section is
        /// hidden in DisableAutoPermissions mode.
        /// </summary>
        [DataMember(Name = nameof(UserSource), Order = 10)]
        [JsonConfEditor(Label = "User source", DefaultValue = Common.Config.UserSource.Dynamic, HideWhen = ".parent{" +
            "._children{.key == 'ModifyPermissionMode' && .value == 'DisableAutoPermissions' }}")]
        public Common.Config.UserSource UserSource { get; set; }

        /// <summary>
        /// Shown only when UserSource is User and never in DisableAutoPermissions mode; AllowEmpty
        /// lets it stay unset.
        /// </summary>
        [DataMember(Name = nameof(User), Order = 11)]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUsers, AllowEmpty = true)]
        [JsonConfEditor(Hidden = true, HideWhen = ".parent{" +
            "._children{.key == 'ModifyPermissionMode' && .value == 'DisableAutoPermissions' }}",
            ShowWhen = ".parent{" +
            "._children{.key == 'UserSource' && .value == 'User' }}")]
        public MFIdentifier User { get; set; }

        /// <summary>
        /// Same rules as User, but shown for the Group source and listed from the user-group value
        /// list.
        /// </summary>
        [DataMember(Name = nameof(Group), Order = 12)]
        [MFValueListItem(ValueList = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups, AllowEmpty = true)]
        [JsonConfEditor(Hidden = true, HideWhen = ".parent{" +
            "._children{.key == 'ModifyPermissionMode' && .value == 'DisableAutoPermissions' }}",
            ShowWhen = ".parent{" +
            "._children{.key == 'UserSource' && .value == 'Group' }}")]
        public MFIdentifier Group { get; set; }

        /// <summary>
        /// Shown only for the Dynamic source, since it is hidden for User, Group and
        /// DisableAutoPermissions; GroupOrUserId passes the text unchanged to UserParser as the
        /// property expression.
        /// </summary>
        [DataMember(Name = nameof(Value), Order = 13)]
        [JsonConfEditor(TypeEditor = "placeholderText",  IsRequired = false, Hidden = false, HideWhen = ".parent{" +
            "._children{.key == 'UserSource' && (.value == 'User' || .value == 'Group')} || " +
            "._children{.key == 'ModifyPermissionMode' && .value == 'DisableAutoPermissions' }}",
            HelpText = "Pick user or user-group dynamically from property")]
        public string Value { get; set; }

        /// <summary>
        /// All four rights default to MFPermissionNotSet both in code and in the editor, and all
        /// are hidden in Delete and DisableAutoPermissions modes.
        /// </summary>
        [DataMember(Name = nameof(ReadPermission), Order = 14)]
        [MFValueListItem(ValueList = 2, AllowEmpty = true)]
        [JsonConfEditor(DefaultValue = MFPermission.MFPermissionNotSet, HideWhen = ".parent{" +
            "  ._children{ .key == 'ModifyPermissionMode' && (.value == 'Delete' || .value == 'DisableAutoPermissions' ) }}",
            HelpText = "Allows user or user group to read object and its properties but without edit permissions.")]
        public MFPermission ReadPermission { get; set; } = MFPermission.MFPermissionNotSet;

        /// <summary>
        /// Shares the default and hiding rules of ReadPermission.
        /// </summary>
        [DataMember(Name = nameof(EditPermission), Order = 15)]
        [MFValueListItem(ValueList = 2, AllowEmpty = true)]
        [JsonConfEditor(DefaultValue = MFPermission.MFPermissionNotSet, HideWhen = ".parent{" +
            "  ._children{ .key == 'ModifyPermissionMode' && (.value == 'Delete' || .value == 'DisableAutoPermissions' ) }}",
            HelpText = "Allows user or user group to edit object and its properties.")]
        public MFPermission EditPermission { get; set; } = MFPermission.MFPermissionNotSet;

        [DataMember(Name = nameof(DeletePermission), Order = 16)]
        [MFValueListItem(ValueList = 2, AllowEmpty = true)]
        [JsonConfEditor(DefaultValue = MFPermission.MFPermissionNotSet, HideWhen = ".parent{" +
            "  ._children{ .key == 'ModifyPermissionMode' && (.value == 'Delete' || .value == 'DisableAutoPermissions' ) }}",
            HelpText = "Allows user or user group to delete the object and its properties.")]
        public MFPermission DeletePermission { get; set; } = MFPermission.MFPermissionNotSet;

        [DataMember(Name = nameof(ChangePermissionsPermission), Order = 17)]
        [MFValueListItem(ValueList = 2, AllowEmpty = true)]
        [JsonConfEditor(DefaultValue = MFPermission.MFPermissionNotSet, HideWhen = ".parent{" +
            "  ._children{ .key == 'ModifyPermissionMode' && (.value == 'Delete' || .value == 'DisableAutoPermissions' ) }}",
            HelpText = "Allows user or user group to change permission on the object.")]
        public MFPermission ChangePermissionsPermission { get; set; } = MFPermission.MFPermissionNotSet;

        /// <summary>
        /// Gets or user id of user or user group on which clients action is performed. 
        /// </summary>
        /// <param name="isGroup"> true if user is actually a MFACLEntryTypeUserGroup, by default is false. </param> 
        /// <returns> Int value representing user or user group id on which client action is performed. </returns>
        public int GroupOrUserId(ObjVerEx objVerEx, out bool isGroup)
        {
            // Set first because an out parameter must be assigned before returning, which also
            // makes the fixed User case report a non-group.
            isGroup = false;
            switch (UserSource)
            {
                case Common.Config.UserSource.Dynamic:
                    // The parser resolves the expression against the given object version and sets
                    // isGroup itself, overwriting the false assigned above.
                    return UserParser.GetUserFromPropertyExpression(objVerEx, Value, out isGroup);
                case Common.Config.UserSource.User:
                    // Returns the selected user's id as an int; isGroup stays false.
                    return (int)User;
                case Common.Config.UserSource.Group:
                    // Example: with UserSource Group and a group resolving to id 5, the caller
                    // gets 5 and isGroup true.
                    isGroup = true;
                    return (int)Group;
                default:
                    // Reached only for a value outside the three handled members, such as a number
                    // cast into the enum.
                    throw new ArgumentOutOfRangeException($"Invalid user source {UserSource}");
            }
        }
    }

    /// <summary>
    /// Selects the version scope described in SetPermissionVersion's help text: the latest version
    /// only, earlier versions only, or every version.
    /// </summary>
    public enum PermissionSetVersion
    {
        LatestObjVersion = 0,
        AllPreviousObjVersion = 1,
        AllObjVersions = 2
    }

    /// <summary>
    /// Editor HideWhen expressions compare Delete and DisableAutoPermissions by name, so renaming
    /// these members needs matching changes there; Append, value 0, is the editor default.
    /// </summary>
    public enum PermissionSetMode
    {
        Append = 0,
        Overwrite = 1,
        Delete = 2,
        DisableAutoPermissions = 3
    }
}
