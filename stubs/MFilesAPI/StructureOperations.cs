// Stand-in for the structure operations of the M-Files COM API (MFilesAPI): property definitions, classes, object
// types, value lists and items, workflows, users, groups, named value storage, extension methods, views.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFilesAPI
{
    public abstract partial class VaultOperationsBase
    {
        protected readonly Vault vault;
        internal VaultStore S => vault.Store;
        internal VaultOperationsBase(Vault vault) { this.vault = vault; }

        internal static int ByAlias<T>(IEnumerable<T> items, Func<T, SemanticAliases> aliases, Func<T, int> id, string alias)
        {
            if (string.IsNullOrWhiteSpace(alias)) return -1;
            foreach (var i in items)
                if (aliases(i)?.Has(alias) == true) return id(i);
            return -1;
        }

        internal static bool SameGuid(string a, string b) => string.Equals(a?.Trim('{', '}'), b?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase);
    }

    public partial class VaultPropertyDefOperations : VaultOperationsBase
    {
        internal VaultPropertyDefOperations(Vault v) : base(v) { }
        public PropertyDef GetPropertyDef(int propertyDef) => S.GetPropertyDef(propertyDef).PropertyDef.Clone();
        public PropertyDefAdmin GetPropertyDefAdmin(int propertyDef) => S.GetPropertyDef(propertyDef).Clone();
        public PropertyDefs GetPropertyDefs() { var r = new PropertyDefs(); foreach (var p in S.PropertyDefs.Values) r.Add(-1, p.PropertyDef.Clone()); return r; }
        public PropertyDefsAdmin GetPropertyDefsAdmin() { var r = new PropertyDefsAdmin(); foreach (var p in S.PropertyDefs.Values) r.Add(-1, p.Clone()); return r; }
        public int GetPropertyDefIDByAlias(string alias) => ByAlias(S.PropertyDefs.Values, p => p.SemanticAliases, p => p.PropertyDef.ID, alias);
        public int GetPropertyDefIDByGUID(string guid) => S.PropertyDefs.Values.FirstOrDefault(p => SameGuid(p.PropertyDef.GUID, guid))?.PropertyDef.ID ?? throw Err.NotFound("Property definition " + guid);
        public PropertyDefAdmin AddPropertyDefAdmin(PropertyDefAdmin admin)
        {
            var a = admin.Clone();
            if (a.PropertyDef.ID <= 0)
                a.PropertyDef.ID = Math.Max(1000, S.PropertyDefs.Keys.DefaultIfEmpty(0).Max() + 1);
            if (a.PropertyDef.DataType == MFDataType.MFDatatypeLookup || a.PropertyDef.DataType == MFDataType.MFDatatypeMultiSelectLookup) a.PropertyDef.BasedOnValueList = true;
            S.PropertyDefs[a.PropertyDef.ID] = a;
            return a.Clone();
        }
        public void UpdatePropertyDefAdmin(PropertyDefAdmin admin) { S.GetPropertyDef(admin.PropertyDef.ID); S.PropertyDefs[admin.PropertyDef.ID] = admin.Clone(); }
        public void RemovePropertyDefAdmin(int propertyDef) => S.PropertyDefs.Remove(propertyDef);
    }

    public partial class VaultClassOperations : VaultOperationsBase
    {
        internal VaultClassOperations(Vault v) : base(v) { }
        private ObjectClassAdmin Get(int id) => S.Classes.TryGetValue(id, out var c) ? c : throw Err.NotFound("The class " + id + " does not exist.");
        internal static ObjectClass ToClass(ObjectClassAdmin a)
        {
            var c = new ObjectClass { ID = a.ID, Name = a.Name, ObjectType = a.ObjectType, NamePropertyDef = a.NamePropertyDef, Workflow = a.Workflow, ForceWorkflow = a.ForceWorkflow };
            foreach (var p in a.AssociatedPropertyDefs) c.AssociatedPropertyDefs.Add(-1, new AssociatedPropertyDef { PropertyDef = p.PropertyDef, Required = p.Required });
            return c;
        }
        internal static ObjectClassAdmin Copy(ObjectClassAdmin a)
        {
            var c = new ObjectClassAdmin { ID = a.ID, Name = a.Name, ObjectType = a.ObjectType, NamePropertyDef = a.NamePropertyDef, Workflow = a.Workflow, ForceWorkflow = a.ForceWorkflow, SemanticAliases = a.SemanticAliases.Clone(), GUID = a.GUID };
            foreach (var p in a.AssociatedPropertyDefs) c.AssociatedPropertyDefs.Add(-1, new AssociatedPropertyDef { PropertyDef = p.PropertyDef, Required = p.Required });
            return c;
        }
        public ObjectClass GetObjectClass(int classId) => ToClass(Get(classId));
        public ObjectClassAdmin GetObjectClassAdmin(int classId) => Copy(Get(classId));
        public ObjectClasses GetObjectClasses(int objectType) { var r = new ObjectClasses(); foreach (var c in S.Classes.Values.Where(c => c.ObjectType == objectType)) r.Add(-1, ToClass(c)); return r; }
        public ObjectClasses GetAllObjectClasses() { var r = new ObjectClasses(); foreach (var c in S.Classes.Values) r.Add(-1, ToClass(c)); return r; }
        public ObjectClassesAdmin GetAllObjectClassesAdmin() { var r = new ObjectClassesAdmin(); foreach (var c in S.Classes.Values) r.Add(-1, Copy(c)); return r; }
        public int GetObjectClassIDByAlias(string alias) => ByAlias(S.Classes.Values, c => c.SemanticAliases, c => c.ID, alias);
        public int GetObjectClassIDByGUID(string guid) => S.Classes.Values.FirstOrDefault(c => SameGuid(c.GUID, guid))?.ID ?? throw Err.NotFound("Class " + guid);
        public ObjectClassAdmin AddObjectClassAdmin(ObjectClassAdmin admin)
        {
            var a = Copy(admin);
            if (a.ID <= 0) a.ID = Math.Max(1, S.Classes.Keys.DefaultIfEmpty(0).Max() + 1);
            S.Classes[a.ID] = a;
            return Copy(a);
        }
        public void UpdateObjectClassAdmin(ObjectClassAdmin admin) { Get(admin.ID); S.Classes[admin.ID] = Copy(admin); }
    }

    public partial class VaultObjectTypeOperations : VaultOperationsBase
    {
        internal VaultObjectTypeOperations(Vault v) : base(v) { }
        private ObjTypeAdmin Get(int id) => S.ObjectTypes.TryGetValue(id, out var t) ? t : throw Err.NotFound("The object type " + id + " does not exist.");
        public ObjType GetObjectType(int objectType) => Get(objectType).ObjectType.Clone();
        public ObjTypeAdmin GetObjectTypeAdmin(int objectType) => Get(objectType).Clone();
        public ObjTypes GetObjectTypes() { var r = new ObjTypes(); foreach (var t in S.ObjectTypes.Values.Where(t => t.ObjectType.RealObjectType)) r.Add(-1, t.ObjectType.Clone()); return r; }
        public ObjTypeAdmins GetObjectTypesAdmin() { var r = new ObjTypeAdmins(); foreach (var t in S.ObjectTypes.Values.Where(t => t.ObjectType.RealObjectType)) r.Add(-1, t.Clone()); return r; }
        public int GetObjectTypeIDByAlias(string alias) => ByAlias(S.ObjectTypes.Values, t => t.SemanticAliases, t => t.ObjectType.ID, alias);
        public int GetObjectTypeIDByGUID(string guid) => S.ObjectTypes.Values.FirstOrDefault(t => SameGuid(t.ObjectType.GUID, guid))?.ObjectType.ID ?? throw Err.NotFound("Object type " + guid);
        public ObjTypeAdmin AddObjectTypeAdmin(ObjTypeAdmin admin)
        {
            var a = admin.Clone();
            if (a.ObjectType.ID <= 0 && S.ObjectTypes.ContainsKey(a.ObjectType.ID)) a.ObjectType.ID = Math.Max(101, S.ObjectTypes.Keys.Max() + 1);
            S.ObjectTypes[a.ObjectType.ID] = a;
            return a.Clone();
        }
        public void UpdateObjectTypeAdmin(ObjTypeAdmin admin) { Get(admin.ObjectType.ID); S.ObjectTypes[admin.ObjectType.ID] = admin.Clone(); }
    }

    public partial class VaultValueListOperations : VaultOperationsBase
    {
        internal VaultValueListOperations(Vault v) : base(v) { }
        public ObjType GetValueList(int valueList) => vault.ObjectTypeOperations.GetObjectType(valueList);
        public ObjTypeAdmin GetValueListAdmin(int valueList) => vault.ObjectTypeOperations.GetObjectTypeAdmin(valueList);
        public ObjTypes GetValueLists() { var r = new ObjTypes(); foreach (var t in S.ObjectTypes.Values) r.Add(-1, t.ObjectType.Clone()); return r; }
        public int GetValueListIDByAlias(string alias) => ByAlias(S.ObjectTypes.Values, t => t.SemanticAliases, t => t.ObjectType.ID, alias);
        public int GetValueListIDByGUID(string guid) => vault.ObjectTypeOperations.GetObjectTypeIDByGUID(guid);
        public ObjTypeAdmin AddValueListAdmin(ObjTypeAdmin admin) { admin.ObjectType.RealObjectType = false; return vault.ObjectTypeOperations.AddObjectTypeAdmin(admin); }
    }

    public partial class VaultValueListItemOperations : VaultOperationsBase
    {
        internal VaultValueListItemOperations(Vault v) : base(v) { }

        public ValueListItem GetValueListItemByID(int valueList, int itemId) =>
            S.ItemsOf(valueList).FirstOrDefault(i => i.ID == itemId)?.Clone() ?? throw Err.NotFound("The value list item " + itemId + " does not exist in the value list " + valueList + ".");

        public ValueListItem GetValueListItemByDisplayID(int valueList, string displayId) =>
            S.ItemsOf(valueList).FirstOrDefault(i => (i.DisplayID ?? i.ID.ToString()) == displayId)?.Clone() ?? throw Err.NotFound("The value list item " + displayId + " does not exist in the value list " + valueList + ".");

        public int GetValueListItemIDByGUID(int valueList, string guid) =>
            S.ItemsOf(valueList).FirstOrDefault(i => SameGuid(i.ItemGUID, guid))?.ID ?? throw Err.NotFound("The value list item " + guid + " does not exist.");

        /// <summary>
        /// In this stub, updateFromServer and refreshType are ignored and the items always come
        /// from the in-memory store, whereas the M-Files API can refresh a value list from its
        /// external database when asked to.
        /// </summary>
        public ValueListItems GetValueListItems(int valueList, bool updateFromServer = false, MFExternalDBRefreshType refreshType = MFExternalDBRefreshType.MFExternalDBRefreshTypeNone)
        {
            var r = new ValueListItems();
            foreach (var i in S.ItemsOf(valueList).Where(i => !i.Deleted)) r.Add(-1, i.Clone());
            return r;
        }

        public ValueListItem AddValueListItem(int valueList, ValueListItem item, bool adminMode = false)
        {
            if (!S.ValueListItems.TryGetValue(valueList, out var l)) S.ValueListItems[valueList] = l = new List<ValueListItem>();
            var c = item.Clone();
            c.ValueListID = valueList;
            if (c.ID <= 0) c.ID = l.Select(x => x.ID).DefaultIfEmpty(0).Max() + 1;
            if (string.IsNullOrEmpty(c.DisplayID)) c.DisplayID = c.ID.ToString();
            l.RemoveAll(x => x.ID == c.ID);
            l.Add(c);
            return c.Clone();
        }

        public void UpdateValueListItem(ValueListItem item)
        {
            if (!S.ValueListItems.TryGetValue(item.ValueListID, out var l)) throw Err.NotFound("The value list " + item.ValueListID + " has no items.");
            var i = l.FindIndex(x => x.ID == item.ID);
            if (i < 0) throw Err.NotFound("The value list item " + item.ID + " does not exist.");
            l[i] = item.Clone();
        }

        public void RemoveValueListItem(int valueList, int itemId)
        {
            if (S.ValueListItems.TryGetValue(valueList, out var l)) { var i = l.FirstOrDefault(x => x.ID == itemId); if (i != null) i.Deleted = true; }
        }

        public ValueListItemSearchResults SearchForValueListItems(int valueList, SearchConditions conditions = null)
            => SearchForValueListItemsEx(valueList, conditions);

        /// <summary>
        /// In this stub, updateFromServer, refreshType and replaceCurrentWithAll are ignored and
        /// only the in-memory items are searched, whereas the M-Files API can refresh an external
        /// value list before searching.
        /// </summary>
        public ValueListItemSearchResults SearchForValueListItemsEx(int valueList, SearchConditions conditions = null, bool updateFromServer = false, MFExternalDBRefreshType refreshType = MFExternalDBRefreshType.MFExternalDBRefreshTypeNone, bool replaceCurrentWithAll = false, int maxResults = 0)
        {
            var r = new ValueListItemSearchResults();
            foreach (var item in S.ItemsOf(valueList))
            {
                bool ok = true;
                if (conditions != null)
                    foreach (var c in conditions)
                    {
                        TypedValue actual = new TypedValue();
                        switch (c.Expression.DataValueListItemPropertyDef)
                        {
                            case MFValueListItemPropertyDef.MFValueListItemPropertyDefName: actual.SetValue(MFDataType.MFDatatypeText, item.Name); break;
                            case MFValueListItemPropertyDef.MFValueListItemPropertyDefDeleted: actual.SetValue(MFDataType.MFDatatypeBoolean, item.Deleted); break;
                            case MFValueListItemPropertyDef.MFValueListItemPropertyDefOwner: actual.SetValue(MFDataType.MFDatatypeLookup, item.HasOwner ? (object)item.OwnerID : null); break;
                            case MFValueListItemPropertyDef.MFValueListItemPropertyDefParent: actual.SetValue(MFDataType.MFDatatypeLookup, item.HasParent ? (object)item.ParentID : null); break;
                            case MFValueListItemPropertyDef.MFValueListItemPropertyDefExtID: actual.SetValue(MFDataType.MFDatatypeText, item.DisplayID); break;
                            case MFValueListItemPropertyDef.MFValueListItemPropertyDefItemGUID: actual.SetValue(MFDataType.MFDatatypeText, item.ItemGUID); break;
                            default: actual.SetValue(MFDataType.MFDatatypeInteger, item.ID); break;
                        }
                        if (!ConditionEvaluator.Match(actual, c.ConditionType, c.TypedValue)) { ok = false; break; }
                    }
                if (ok) r.Add(-1, item.Clone());
                if (maxResults > 0 && r.Count >= maxResults) { r.MoreResults = true; break; }
            }
            return r;
        }
    }

    public partial class VaultWorkflowOperations : VaultOperationsBase
    {
        internal VaultWorkflowOperations(Vault v) : base(v) { }
        private WorkflowAdmin Get(int id) => S.Workflows.TryGetValue(id, out var w) ? w : throw Err.NotFound("The workflow " + id + " does not exist.");
        /// <summary>
        /// This stub returns the stored WorkflowAdmin itself, so edits to it change the vault state
        /// without any call to UpdateWorkflowAdmin. The M-Files API hands out an object whose
        /// changes take effect only once they are saved.
        /// </summary>
        public WorkflowAdmin GetWorkflowAdmin(int workflow) => Get(workflow);
        /// <summary>
        /// In this stub, updateFromServer is ignored and only the ID, Name and ObjectClass of the
        /// stored workflow are copied into the result.
        /// </summary>
        public Workflow GetWorkflowForClient(int workflow, bool updateFromServer = false) { var w = Get(workflow).Workflow; return new Workflow { ID = w.ID, Name = w.Name, ObjectClass = w.ObjectClass }; }
        public WorkflowsAdmin GetWorkflowsAdmin() { var r = new WorkflowsAdmin(); foreach (var w in S.Workflows.Values) r.Add(-1, w); return r; }
        public Workflows GetWorkflowsForClient(bool updateFromServer = false) { var r = new Workflows(); foreach (var w in S.Workflows.Values) r.Add(-1, GetWorkflowForClient(w.Workflow.ID)); return r; }
        public States GetWorkflowStates(int workflow, TypedValue currentState = null)
        {
            var r = new States();
            foreach (var s in Get(workflow).States) r.Add(-1, new State { ID = s.ID, Name = s.Name, Workflow = workflow, SelectableFlag = s.SelectableFlag });
            return r;
        }
        public StateTransitions GetWorkflowStateTransitions(int workflow) => Get(workflow).StateTransitions;
        public int GetWorkflowIDByAlias(string alias) => ByAlias(S.Workflows.Values, w => w.SemanticAliases, w => w.Workflow.ID, alias);
        public int GetWorkflowIDByGUID(string guid) => S.Workflows.Values.FirstOrDefault(w => SameGuid(w.GUID, guid))?.Workflow.ID ?? throw Err.NotFound("Workflow " + guid);
        public int GetWorkflowStateIDByAlias(string alias) => ByAlias(S.Workflows.Values.SelectMany(w => w.States), s => s.SemanticAliases, s => s.ID, alias);
        public int GetWorkflowStateIDByGUID(string guid) => S.Workflows.Values.SelectMany(w => w.States).FirstOrDefault(s => SameGuid(s.GUID, guid))?.ID ?? throw Err.NotFound("State " + guid);
        public int GetWorkflowStateTransitionIDByAlias(string alias) => ByAlias(S.Workflows.Values.SelectMany(w => w.StateTransitions), s => s.SemanticAliases, s => s.ID, alias);
        public WorkflowAdmin AddWorkflowAdmin(WorkflowAdmin admin)
        {
            if (admin.Workflow.ID <= 0) admin.Workflow.ID = S.Workflows.Keys.DefaultIfEmpty(100).Max() + 1;
            int next = S.Workflows.Values.SelectMany(w => w.States).Select(s => s.ID).DefaultIfEmpty(100).Max() + 1;
            foreach (var s in admin.States) if (s.ID <= 0) s.ID = next++;
            int nextT = S.Workflows.Values.SelectMany(w => w.StateTransitions).Select(s => s.ID).DefaultIfEmpty(100).Max() + 1;
            foreach (var t in admin.StateTransitions) if (t.ID <= 0) t.ID = nextT++;
            S.Workflows[admin.Workflow.ID] = admin;
            return admin;
        }
        public void UpdateWorkflowAdmin(WorkflowAdmin admin) { Get(admin.Workflow.ID); S.Workflows[admin.Workflow.ID] = admin; }
    }

    public partial class VaultUserOperations : VaultOperationsBase
    {
        internal VaultUserOperations(Vault v) : base(v) { }
        private StoredUser Get(int id) => S.Users.TryGetValue(id, out var u) ? u : throw Err.NotFound("The user " + id + " does not exist.");
        public UserAccount GetUserAccount(int userId) { var a = Get(userId).Account; return new UserAccount { ID = a.ID, LoginName = a.LoginName, InternalUser = a.InternalUser, Enabled = a.Enabled }; }
        public UserAccounts GetUserAccounts() { var r = new UserAccounts(); foreach (var u in S.Users.Values) r.Add(-1, GetUserAccount(u.Account.ID)); return r; }
        public LoginAccount GetLoginAccountOfUser(int userId) { var l = Get(userId).Login; return new LoginAccount { AccountName = l.AccountName, UserName = l.UserName, DomainName = l.DomainName, FullName = l.FullName, EmailAddress = l.EmailAddress, Enabled = l.Enabled, AccountType = l.AccountType }; }
        public LoginAccounts GetLoginAccounts() { var r = new LoginAccounts(); foreach (var u in S.Users.Values) r.Add(-1, GetLoginAccountOfUser(u.Account.ID)); return r; }
        public int GetUserIDByLoginName(string loginName) => S.Users.Values.FirstOrDefault(u => string.Equals(u.Login.AccountName, loginName, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Account.LoginName, loginName, StringComparison.OrdinalIgnoreCase))?.Account.ID ?? throw Err.NotFound("The user " + loginName + " does not exist.");
        /// <summary>Adds a user with its login account (host side).</summary>
        public UserAccount AddUserAccount(UserAccount account, LoginAccount login = null)
        {
            if (account.ID <= 0) account.ID = S.Users.Keys.DefaultIfEmpty(0).Max() + 1;
            login = login ?? new LoginAccount { AccountName = account.LoginName, UserName = account.LoginName, FullName = account.LoginName };
            if (string.IsNullOrEmpty(account.LoginName)) account.LoginName = login.AccountName;
            S.Users[account.ID] = new StoredUser { Account = account, Login = login };
            return account;
        }
    }

    public partial class VaultUserGroupOperations : VaultOperationsBase
    {
        internal VaultUserGroupOperations(Vault v) : base(v) { }
        private UserGroupAdmin Get(int id) => S.Groups.TryGetValue(id, out var g) ? g : throw Err.NotFound("The user group " + id + " does not exist.");
        public UserGroup GetUserGroup(int groupId) { var g = Get(groupId).UserGroup; return new UserGroup { ID = g.ID, Name = g.Name, Predefined = g.Predefined, Members = g.Members.Clone() }; }
        public UserGroupAdmin GetUserGroupAdmin(int groupId) { var g = Get(groupId); return new UserGroupAdmin { UserGroup = GetUserGroup(groupId), SemanticAliases = g.SemanticAliases.Clone() }; }
        public UserGroups GetUserGroups() { var r = new UserGroups(); foreach (var g in S.Groups.Values) r.Add(-1, GetUserGroup(g.UserGroup.ID)); return r; }
        public int GetUserGroupIDByAlias(string alias) => ByAlias(S.Groups.Values, g => g.SemanticAliases, g => g.UserGroup.ID, alias);
        public UserGroupAdmin AddUserGroupAdmin(UserGroupAdmin admin)
        {
            if (admin.UserGroup.ID <= 0) admin.UserGroup.ID = S.Groups.Keys.DefaultIfEmpty(0).Max() + 1;
            S.Groups[admin.UserGroup.ID] = admin;
            return admin;
        }
        public void UpdateUserGroupAdmin(UserGroupAdmin admin) { Get(admin.UserGroup.ID); S.Groups[admin.UserGroup.ID] = admin; }
    }

    public partial class VaultNamedValueStorageOperations : VaultOperationsBase
    {
        internal VaultNamedValueStorageOperations(Vault v) : base(v) { }
        public NamedValues GetNamedValues(MFNamedValueType type, string ns) => S.GetNvs(type, ns).Clone();
        public void SetNamedValues(MFNamedValueType type, string ns, NamedValues values)
        {
            var store = S.GetNvs(type, ns);
            foreach (var name in values.Names) store[name] = values[name];
        }
        public void RemoveNamedValues(MFNamedValueType type, string ns, Strings names)
        {
            var store = S.GetNvs(type, ns);
            foreach (var name in names) store.Remove(name);
        }
    }

    public partial class VaultExtensionMethodOperations : VaultOperationsBase
    {
        internal VaultExtensionMethodOperations(Vault v) : base(v) { }
        /// <summary>Raises MFEventHandlerVaultExtensionMethod and returns the handler's output.</summary>
        public string ExecuteVaultExtensionMethod(string methodIdentifier, string input)
        {
            var args = vault.Raise(MFEventHandlerType.MFEventHandlerVaultExtensionMethod, null, null, a => { a.Input = input; a.ExtensionMethodName = methodIdentifier; });
            if (!args.Handled && args.Output == null) throw Err.NotFound("The vault extension method \"" + methodIdentifier + "\" does not exist.");
            return args.Output ?? "";
        }
        /// <summary>
        /// In this stub, this always returns true, whatever the identifier. The M-Files API reports
        /// whether an active vault extension method with that identifier exists.
        /// </summary>
        public bool DoesActiveVaultExtensionMethodExist(string methodIdentifier) => true;
    }

    public partial class VaultViewOperations : VaultOperationsBase
    {
        internal VaultViewOperations(Vault v) : base(v) { }
        public Views GetViews() { var r = new Views(); foreach (var x in S.Views) r.Add(-1, x); return r; }
        public View GetView(int id) => S.Views.FirstOrDefault(x => x.ID == id) ?? throw Err.NotFound("The view " + id + " does not exist.");
        public View AddTemporarySearchView(View view) { if (view.ID <= 0) view.ID = S.Views.Select(x => x.ID).DefaultIfEmpty(100).Max() + 1; S.Views.Add(view); return view; }
    }
}

namespace MFilesAPI
{
    /// <summary>The vault's application task queues (names only; the tasks themselves live in the VAF task manager).</summary>
    public partial class VaultApplicationTaskOperations : VaultOperationsBase
    {
        internal VaultApplicationTaskOperations(Vault v) : base(v) { }
        private readonly List<string> queues = new List<string>();

        /// <summary>Raised with the queue id when a queue is cleared and destroyed (the task manager drops its tasks).</summary>
        public event EventHandler<string> TaskQueueDestroyed;

        /// <summary>Stand-in: the task manager registers each queue it serves.</summary>
        public void RegisterTaskQueue(string queueId) { if (!queues.Contains(queueId)) queues.Add(queueId); }

        public Strings GetTaskQueues() { var s = new Strings(); foreach (var q in queues) s.Add(-1, q); return s; }

        public void ClearAndDestroyTaskQueue(string queueId)
        {
            if (!queues.Remove(queueId)) throw Err.NotFound("The task queue " + queueId + " does not exist.");
            TaskQueueDestroyed?.Invoke(vault, queueId);
        }
    }
}
