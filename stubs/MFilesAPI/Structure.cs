// Stand-in for the vault structure classes of the M-Files COM API (MFilesAPI): object types, classes, property
// definitions, value list items, workflows, states, transitions, users, groups, named values, ACLs (plain data).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFilesAPI
{
    /// <summary>Semantic aliases: one string, aliases separated by semicolons.</summary>
    public partial class SemanticAliases
    {
        public string Value { get; set; } = "";
        public SemanticAliases Clone() => new SemanticAliases { Value = Value };
        internal bool Has(string alias) => !string.IsNullOrWhiteSpace(alias) && (Value ?? "").Split(';').Any(a => string.Equals(a.Trim(), alias.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public interface IObjectTypeAdmin { ObjType ObjectType { get; set; } SemanticAliases SemanticAliases { get; set; } }
    public interface IObjectClassAdmin { int ID { get; set; } string Name { get; set; } SemanticAliases SemanticAliases { get; set; } }
    public interface IPropertyDefAdmin { PropertyDef PropertyDef { get; set; } SemanticAliases SemanticAliases { get; set; } }
    public interface IUserGroup { int ID { get; set; } string Name { get; set; } IDs Members { get; set; } }

    public partial class ObjType
    {
        public int ID { get; set; }
        public string NameSingular { get; set; } = "";
        public string NamePlural { get; set; } = "";
        public bool RealObjectType { get; set; } = true;
        public bool External { get; set; }
        public bool AllowAdding { get; set; } = true;
        public bool HasOwnerType { get; set; }
        public int OwnerType { get; set; }
        public int OwnerPropertyDef { get; set; }
        public int DefaultPropertyDef { get; set; }
        public bool Hierarchical { get; set; }
        public string GUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public bool CanHaveFiles { get; set; }
        public int ReadOnlyPropertiesDuringInsert { get; set; }
        public int ReadOnlyPropertiesDuringModify { get; set; }
        public ObjType Clone() => (ObjType)MemberwiseClone();
    }
    public partial class ObjTypeClass : ObjType { }
    public partial class ObjTypes : MFCollection<ObjType> { }

    public partial class ObjTypeAdmin : IObjectTypeAdmin
    {
        public ObjType ObjectType { get; set; } = new ObjType();
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
        public bool ExternalDBRefreshEnabled { get; set; }
        public MFExternalDBRefreshType ExternalDBRefreshType { get; set; }
        public ObjTypeAdmin Clone() => new ObjTypeAdmin { ObjectType = ObjectType.Clone(), SemanticAliases = SemanticAliases.Clone() };
    }
    public partial class ObjTypeAdmins : MFCollection<ObjTypeAdmin> { }

    public partial class AssociatedPropertyDef
    {
        public int PropertyDef { get; set; }
        public bool Required { get; set; }
    }
    public partial class AssociatedPropertyDefs : MFCollection<AssociatedPropertyDef> { }

    public partial class ObjectClass
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public int ObjectType { get; set; }
        public int NamePropertyDef { get; set; }
        public int Workflow { get; set; }
        public bool ForceWorkflow { get; set; }
        public AssociatedPropertyDefs AssociatedPropertyDefs { get; set; } = new AssociatedPropertyDefs();
    }
    public partial class ObjectClasses : MFCollection<ObjectClass> { }

    public partial class ObjectClassAdmin : IObjectClassAdmin
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public int ObjectType { get; set; }
        public int NamePropertyDef { get; set; }
        public int Workflow { get; set; }
        public bool ForceWorkflow { get; set; }
        public AssociatedPropertyDefs AssociatedPropertyDefs { get; set; } = new AssociatedPropertyDefs();
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
        public string GUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
    }
    public partial class ObjectClassesAdmin : MFCollection<ObjectClassAdmin> { }

    public partial class AutomaticValue
    {
        /// <summary>Calculated value (VBScript) code.</summary>
        public string CVVCode { get; set; } = "";
        /// <summary>Automatic numbering (VBScript) code.</summary>
        public string ANVCode { get; set; } = "";
        public string SimpleConcatenation { get; set; } = "";
        public int CalculationOrderNumber { get; set; }
        public AutomaticValue Clone() => (AutomaticValue)MemberwiseClone();
    }

    public partial class PropertyDef
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public MFDataType DataType { get; set; } = MFDataType.MFDatatypeText;
        public bool BasedOnValueList { get; set; }
        public int ValueList { get; set; }
        public bool ContentType { get; set; }
        public bool Predefined { get; set; }
        public bool AllObjectTypes { get; set; } = true;
        public int ObjectType { get; set; }
        public string GUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public MFAutomaticValueType AutomaticValueType { get; set; }
        public bool ThisIsConflictPD { get; set; }
        public bool ThisIsDefaultPD { get; set; }
        public PropertyDef Clone() => (PropertyDef)MemberwiseClone();
    }
    public partial class PropertyDefClass : PropertyDef { }
    public partial class PropertyDefs : MFCollection<PropertyDef> { }

    public partial class PropertyDefAdmin : IPropertyDefAdmin
    {
        public PropertyDef PropertyDef { get; set; } = new PropertyDef();
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
        public AutomaticValue AutomaticValue { get; set; } = new AutomaticValue();
        public PropertyDefAdmin Clone() => new PropertyDefAdmin { PropertyDef = PropertyDef.Clone(), SemanticAliases = SemanticAliases.Clone(), AutomaticValue = AutomaticValue?.Clone() };
    }
    public partial class PropertyDefsAdmin : MFCollection<PropertyDefAdmin> { }

    public partial class ObjectTypeValueList
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public partial class ValueListItem
    {
        public int ID { get; set; }
        public int ValueListID { get; set; }
        public string Name { get; set; } = "";
        public string DisplayID { get; set; }
        public string ItemGUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public bool Deleted { get; set; }
        public bool HasOwner { get; set; }
        public int OwnerID { get; set; }
        public bool HasParent { get; set; }
        public int ParentID { get; set; }
        public ValueListItem Clone() => (ValueListItem)MemberwiseClone();
    }
    public partial class ValueListItemClass : ValueListItem { }
    public partial class ValueListItems : MFCollection<ValueListItem> { }

    public partial class ValueListItemSearchResults : MFCollection<ValueListItem>
    {
        public bool MoreResults { get; set; }
    }

    public partial class State
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public int Workflow { get; set; }
        public bool SelectableFlag { get; set; } = true;
    }
    public partial class States : MFCollection<State> { }

    public partial class StateAdmin
    {
        public bool ActionAssignToUser { get; set; }
        public ActionAssignToUserDefinition ActionAssignToUserDefinition { get; set; } = new ActionAssignToUserDefinition();
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
        public string GUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public bool SelectableFlag { get; set; } = true;
    }
    public partial class StatesAdmin : MFCollection<StateAdmin> { }

    public partial class ActionAssignToUserDefinition
    {
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public UserOrUserGroupIDExs AssignedTo { get; set; } = new UserOrUserGroupIDExs();
        public int DeadlineInDays { get; set; }
        public bool Deadline { get; set; }
    }

    public partial class IndirectPropertyIDLevel
    {
        public int ID { get; set; }
        public int LevelType { get; set; }
    }
    public partial class IndirectPropertyID : MFCollection<IndirectPropertyIDLevel> { }

    public partial class UserOrUserGroupIDEx
    {
        public int UserOrGroupID { get; set; }
        public MFUserOrUserGroupType UserOrGroupType { get; set; } = MFUserOrUserGroupType.MFUserOrUserGroupTypeUser;
        public IndirectPropertyID IndirectProperty { get; set; }
    }
    public partial class UserOrUserGroupIDExs : MFCollection<UserOrUserGroupIDEx> { }

    public partial class StateTransition
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public int FromState { get; set; }
        public int ToState { get; set; }
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
    }
    public partial class StateTransitions : MFCollection<StateTransition> { }

    public partial class Workflow
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public int ObjectClass { get; set; }
    }
    public partial class Workflows : MFCollection<Workflow> { }

    public partial class WorkflowAdmin
    {
        public Workflow Workflow { get; set; } = new Workflow();
        public StatesAdmin States { get; set; } = new StatesAdmin();
        public StateTransitions StateTransitions { get; set; } = new StateTransitions();
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
        public string GUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
    }
    public partial class WorkflowsAdmin : MFCollection<WorkflowAdmin> { }

    public partial class ObjectVersionWorkflowState
    {
        public TypedValue Workflow { get; set; } = new TypedValue();
        public TypedValue State { get; set; } = new TypedValue();
        public TypedValue StateTransition { get; set; } = new TypedValue();
        public ObjVer ObjVer { get; set; }
        public string VersionComment { get; set; }
    }

    public partial class UserAccount
    {
        public int ID { get; set; }
        public string LoginName { get; set; } = "";
        public bool InternalUser { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool VaultRoles { get; set; }
        public string AccountName => LoginName;
    }
    public partial class UserAccounts : MFCollection<UserAccount> { }

    public partial class LoginAccount
    {
        public string AccountName { get; set; } = "";
        public string UserName { get; set; } = "";
        public string DomainName { get; set; } = "";
        public string FullName { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public MFLoginAccountType AccountType { get; set; } = MFLoginAccountType.MFLoginAccountTypeMFiles;
    }
    public partial class LoginAccounts : MFCollection<LoginAccount> { }

    public enum MFLoginAccountType { MFLoginAccountTypeWindows = 1, MFLoginAccountTypeMFiles = 2 }

    public partial class UserGroup : IUserGroup
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public bool Predefined { get; set; }
        /// <summary>Members: user IDs, and group IDs as negative numbers (like the server).</summary>
        public IDs Members { get; set; } = new IDs();
    }
    public partial class UserGroups : MFCollection<UserGroup> { }

    public partial class UserGroupAdmin
    {
        public UserGroup UserGroup { get; set; } = new UserGroup();
        public SemanticAliases SemanticAliases { get; set; } = new SemanticAliases();
    }

    public partial class NamedValues
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get => values.TryGetValue(name, out var v) ? v : null;
            set => values[name] = value;
        }

        public Strings Names { get { var s = new Strings(); foreach (var k in values.Keys) s.Add(-1, k); return s; } }
        public bool Contains(string name) => values.ContainsKey(name);
        public void Remove(string name) => values.Remove(name);
        public int Count => values.Count;
        public NamedValues Clone() { var c = new NamedValues(); foreach (var kv in values) c.values[kv.Key] = kv.Value; return c; }
    }
    public partial class NamedValuesClass : NamedValues { }

    // ACLs: plain data.
    public partial class AccessControlEntryKey
    {
        public int UserOrGroupID { get; set; }
        public bool IsGroup { get; set; }
        public void SetUserOrGroupID(int id, bool isGroup) { UserOrGroupID = id; IsGroup = isGroup; }
        public AccessControlEntryKey Clone() => (AccessControlEntryKey)MemberwiseClone();
    }
    public partial class AccessControlEntryKeyClass : AccessControlEntryKey { }

    public partial class AccessControlEntryData
    {
        public MFPermission ReadPermission { get; set; }
        public MFPermission EditPermission { get; set; }
        public MFPermission DeletePermission { get; set; }
        public MFPermission AttachObjectsPermission { get; set; }
        public MFPermission ChangePermissionsPermission { get; set; }
        public void SetAllPermissions(MFPermission permission) { ReadPermission = EditPermission = DeletePermission = AttachObjectsPermission = ChangePermissionsPermission = permission; }
        public AccessControlEntryData Clone() => (AccessControlEntryData)MemberwiseClone();
    }
    public partial class AccessControlEntryDataClass : AccessControlEntryData { }

    public partial class AccessControlEntryContainer
    {
        internal readonly List<KeyValuePair<AccessControlEntryKey, AccessControlEntryData>> entries = new List<KeyValuePair<AccessControlEntryKey, AccessControlEntryData>>();
        public bool IsEmpty() => entries.Count == 0;
        public int Count => entries.Count;
        public void Add(AccessControlEntryKey key, AccessControlEntryData data) { Remove(key); entries.Add(new KeyValuePair<AccessControlEntryKey, AccessControlEntryData>(key.Clone(), data.Clone())); }
        public void Remove(AccessControlEntryKey key) => entries.RemoveAll(e => e.Key.UserOrGroupID == key.UserOrGroupID && e.Key.IsGroup == key.IsGroup);
        public AccessControlEntryData At(AccessControlEntryKey key) => entries.FirstOrDefault(e => e.Key.UserOrGroupID == key.UserOrGroupID && e.Key.IsGroup == key.IsGroup).Value ?? throw Err.NotFound("ACL entry");
        public AccessControlEntryKeys GetKeys() { var k = new AccessControlEntryKeys(); foreach (var e in entries) k.Add(-1, e.Key); return k; }
        public void Clear() => entries.Clear();
        public AccessControlEntryContainer Clone() { var c = new AccessControlEntryContainer(); foreach (var e in entries) c.entries.Add(new KeyValuePair<AccessControlEntryKey, AccessControlEntryData>(e.Key.Clone(), e.Value.Clone())); return c; }
    }
    public partial class AccessControlEntryKeys : MFCollection<AccessControlEntryKey> { }

    public partial class AccessControlListComponent
    {
        public AccessControlEntryContainer AccessControlEntries { get; set; } = new AccessControlEntryContainer();
        public bool HasCurrentUser { get; set; }
        public int NamedACLLink { get; set; }
        public bool CanDeactivate { get; set; } = true;
        public bool IsActive { get; set; } = true;
        public AccessControlListComponent Clone() => new AccessControlListComponent { AccessControlEntries = AccessControlEntries.Clone(), HasCurrentUser = HasCurrentUser, NamedACLLink = NamedACLLink, CanDeactivate = CanDeactivate, IsActive = IsActive };
    }
    public partial class AccessControlListComponentClass : AccessControlListComponent { }

    public partial class AccessControlListComponentKey
    {
        public int ItemType { get; set; }
        public int ItemID { get; set; }
        public void SetItemTypeAndID(int type, int id) { ItemType = type; ItemID = id; }
    }
    public partial class AccessControlListComponentKeys : MFCollection<AccessControlListComponentKey> { }
    public partial class AccessControlListComponentKeysClass : AccessControlListComponentKeys { }

    public partial class AccessControlListComponentContainer
    {
        internal readonly Dictionary<string, AccessControlListComponent> items = new Dictionary<string, AccessControlListComponent>();
        internal readonly Dictionary<string, AccessControlListComponentKey> keys = new Dictionary<string, AccessControlListComponentKey>();
        public AccessControlListComponent At(AccessControlListComponentKey key)
        {
            var k = key.ItemType + ":" + key.ItemID;
            if (!items.TryGetValue(k, out var c)) { items[k] = c = new AccessControlListComponent(); keys[k] = key; }
            return c;
        }
        public AccessControlListComponentKeys GetKeys() { var r = new AccessControlListComponentKeys(); foreach (var k in keys.Values) r.Add(-1, new AccessControlListComponentKey { ItemType = k.ItemType, ItemID = k.ItemID }); return r; }
        public int Count => items.Count;
        public AccessControlListComponentContainer Clone() { var c = new AccessControlListComponentContainer(); foreach (var kv in items) { c.items[kv.Key] = kv.Value.Clone(); c.keys[kv.Key] = keys[kv.Key]; } return c; }
    }

    public partial class AccessControlList
    {
        public bool IsFullyAuthoritative { get; set; }
        public bool AutomaticComponentsCanBeDeactivated { get; set; }
        public AccessControlListComponent CustomComponent { get; set; } = new AccessControlListComponent();
        public AccessControlListComponentContainer AutomaticComponents { get; set; } = new AccessControlListComponentContainer();
        public AccessControlList Clone() => new AccessControlList { IsFullyAuthoritative = IsFullyAuthoritative, CustomComponent = CustomComponent.Clone(), AutomaticComponents = AutomaticComponents.Clone() };
        public void CloneFrom(AccessControlList other) { IsFullyAuthoritative = other.IsFullyAuthoritative; CustomComponent = other.CustomComponent.Clone(); AutomaticComponents = other.AutomaticComponents.Clone(); }
    }
    public partial class AccessControlListClass : AccessControlList { }

    public partial class ObjectVersionPermissions
    {
        public AccessControlList AccessControlList { get; set; } = new AccessControlList();
        public ObjVer ObjVer { get; set; }
    }

    public partial class Language
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string LanguageCode { get; set; }
    }
    public partial class Languages : MFCollection<Language> { }

    public partial class View
    {
        /// <summary>
        /// This stub keeps only the ID, name, common flag, parent and search conditions, while the
        /// M-Files API View has further members.
        /// </summary>
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public bool Common { get; set; }
        public int Parent { get; set; }
        public SearchConditions SearchConditions { get; set; } = new SearchConditions();
    }
    public partial class Views : MFCollection<View> { }
}
