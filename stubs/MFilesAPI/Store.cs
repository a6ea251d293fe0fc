// Stand-in for the M-Files server's storage (MFilesAPI): the in-memory data behind Vault and its operations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFilesAPI
{
    internal partial class StoredFile
    {
        public int ID, Version;
        public string Title = "", Extension = "";
        public byte[] Content = new byte[0];
        public DateTime Created = DateTime.UtcNow, Changed = DateTime.UtcNow;
        public string Guid = System.Guid.NewGuid().ToString("B").ToUpperInvariant();
        public StoredFile Copy() => (StoredFile)MemberwiseClone();
        public ObjectFile ToObjectFile() => new ObjectFile { ID = ID, Version = Version, Title = Title, Extension = Extension, LogicalSize = Content.LongLength, ChangeTimeUtc = Changed, CreationTimeUtc = Created, FileGUID = Guid };
    }

    internal partial class StoredVersion
    {
        public int Version;
        public PropertyValues Properties = new PropertyValues();
        public List<StoredFile> Files = new List<StoredFile>();
        public DateTime Modified = DateTime.UtcNow;
        public string VersionGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public bool Deleted;

        public StoredVersion Copy(int newVersion) => new StoredVersion
        {
            Version = newVersion,
            Properties = Properties.Clone(),
            Files = Files.Select(f => f.Copy()).ToList(),
            Modified = DateTime.UtcNow,
            Deleted = Deleted
        };
    }

    internal partial class StoredObject
    {
        public int Type, ID;
        public string Guid = System.Guid.NewGuid().ToString("B").ToUpperInvariant();
        public List<StoredVersion> Versions = new List<StoredVersion>();
        public StoredVersion CheckedOut;
        public int CheckedOutTo;
        public DateTime CheckedOutAt;
        public DateTime Created = DateTime.UtcNow;
        public AccessControlList Acl = new AccessControlList();
        public StoredVersion Latest => Versions.Count > 0 ? Versions[Versions.Count - 1] : null;
        public bool Deleted => (CheckedOut ?? Latest)?.Deleted ?? false;
        public ObjID ObjID => new ObjID { Type = Type, ID = ID };

        public StoredVersion Find(int version)
        {
            if (version < 0) return CheckedOut ?? Latest;
            if (CheckedOut != null && CheckedOut.Version == version) return CheckedOut;
            return Versions.FirstOrDefault(v => v.Version == version);
        }
    }

    internal partial class StoredUser
    {
        public UserAccount Account;
        public LoginAccount Login;
    }

    internal partial class VaultStore
    {
        private readonly Vault vault;
        public VaultStore(Vault vault) { this.vault = vault; }

        public readonly SortedDictionary<int, ObjTypeAdmin> ObjectTypes = new SortedDictionary<int, ObjTypeAdmin>();
        public readonly SortedDictionary<int, ObjectClassAdmin> Classes = new SortedDictionary<int, ObjectClassAdmin>();
        public readonly SortedDictionary<int, PropertyDefAdmin> PropertyDefs = new SortedDictionary<int, PropertyDefAdmin>();
        public readonly Dictionary<int, List<ValueListItem>> ValueListItems = new Dictionary<int, List<ValueListItem>>();
        public readonly SortedDictionary<int, WorkflowAdmin> Workflows = new SortedDictionary<int, WorkflowAdmin>();
        public readonly SortedDictionary<int, StoredUser> Users = new SortedDictionary<int, StoredUser>();
        public readonly SortedDictionary<int, UserGroupAdmin> Groups = new SortedDictionary<int, UserGroupAdmin>();
        public readonly Dictionary<string, StoredObject> Objects = new Dictionary<string, StoredObject>();
        public readonly Dictionary<string, NamedValues> Nvs = new Dictionary<string, NamedValues>();
        public readonly List<View> Views = new List<View>();
        private readonly Dictionary<int, int> nextObjectId = new Dictionary<int, int>();
        private int nextFileId = 1;

        public const int ClassesList = 1, VersionLabelsList = 3, WorkflowsList = 7, StatesList = 8, TransitionsList = 17, GroupsList = 15, UsersList = 16;

        public static string Key(int type, int id) => type + ":" + id;

        public int NewObjectId(int type)
        {
            nextObjectId.TryGetValue(type, out var n);
            var max = Objects.Values.Where(o => o.Type == type).Select(o => o.ID).DefaultIfEmpty(0).Max();
            n = Math.Max(n, max) + 1;
            nextObjectId[type] = n;
            return n;
        }

        public int NewFileId() => nextFileId++;

        /// <summary>
        /// Seeds only part of a real vault's built-ins: a few object types and value lists, the
        /// property definitions below, three classes, one admin user and one user group. A vault
        /// created on an M-Files server holds more of each.
        /// </summary>
        public void AddBuiltIns()
        {
            void Type(int id, string s, string p, bool real, bool files = false) =>
                ObjectTypes[id] = new ObjTypeAdmin { ObjectType = new ObjType { ID = id, NameSingular = s, NamePlural = p, RealObjectType = real, CanHaveFiles = files } };
            Type(0, "Document", "Documents", true, true);
            Type(9, "Document collection", "Document collections", true);
            Type(10, "Assignment", "Assignments", true);
            Type(ClassesList, "Class", "Classes", false);
            Type(WorkflowsList, "Workflow", "Workflows", false);
            Type(StatesList, "State", "States", false);
            Type(TransitionsList, "State transition", "State transitions", false);
            Type(GroupsList, "User group", "User groups", false);
            Type(UsersList, "User", "Users", false);
            Type(VersionLabelsList, "Version label", "Version labels", false);

            void Prop(int id, string name, MFDataType dt, int valueList = 0) =>
                PropertyDefs[id] = new PropertyDefAdmin { PropertyDef = new PropertyDef { ID = id, Name = name, DataType = dt, BasedOnValueList = valueList > 0 || dt == MFDataType.MFDatatypeLookup || dt == MFDataType.MFDatatypeMultiSelectLookup, ValueList = valueList, Predefined = true } };
            Prop(0, "Name or title", MFDataType.MFDatatypeText);
            Prop(20, "Created", MFDataType.MFDatatypeTimestamp);
            Prop(21, "Last modified", MFDataType.MFDatatypeTimestamp);
            Prop(22, "Single file", MFDataType.MFDatatypeBoolean);
            Prop(23, "Last modified by", MFDataType.MFDatatypeLookup, UsersList);
            Prop(25, "Created by", MFDataType.MFDatatypeLookup, UsersList);
            Prop(29, "Version label", MFDataType.MFDatatypeMultiSelectLookup, VersionLabelsList);
            Prop(33, "Comment", MFDataType.MFDatatypeMultiLineText);
            Prop(37, "Is template", MFDataType.MFDatatypeBoolean);
            Prop(38, "Workflow", MFDataType.MFDatatypeLookup, WorkflowsList);
            Prop(39, "State", MFDataType.MFDatatypeLookup, StatesList);
            Prop(44, "Assigned to", MFDataType.MFDatatypeMultiSelectLookup, UsersList);
            Prop(45, "Completed by", MFDataType.MFDatatypeMultiSelectLookup, UsersList);
            Prop(46, "Collection members (documents)", MFDataType.MFDatatypeMultiSelectLookup, 0);
            Prop(97, "Marked as complete by", MFDataType.MFDatatypeMultiSelectLookup, UsersList);
            Prop(100, "Class", MFDataType.MFDatatypeLookup, ClassesList);

            Classes[0] = new ObjectClassAdmin { ID = 0, Name = "Unclassified Document", ObjectType = 0 };
            Classes[-100] = new ObjectClassAdmin { ID = -100, Name = "Assignment", ObjectType = 10 };
            Classes[-101] = new ObjectClassAdmin { ID = -101, Name = "Document collection", ObjectType = 9 };

            Users[1] = new StoredUser { Account = new UserAccount { ID = 1, LoginName = "admin" }, Login = new LoginAccount { AccountName = "admin", UserName = "admin", FullName = "Administrator", EmailAddress = "admin@localhost" } };
            Groups[1] = new UserGroupAdmin { UserGroup = new UserGroup { ID = 1, Name = "All internal and external users", Predefined = true } };
        }

        // ---------- look-ups ----------
        public StoredObject GetObject(int type, int id, bool throwIfMissing = true)
        {
            if (Objects.TryGetValue(Key(type, id), out var o)) return o;
            if (throwIfMissing) throw Err.NotFound("The object (" + type + "-" + id + ") does not exist.");
            return null;
        }

        public StoredVersion GetVersion(ObjVer objVer, out StoredObject obj)
        {
            obj = GetObject(objVer.Type, objVer.ID);
            return obj.Find(objVer.Version) ?? throw Err.NotFound("The object version " + objVer + " does not exist.");
        }

        public PropertyDefAdmin GetPropertyDef(int id) =>
            PropertyDefs.TryGetValue(id, out var p) ? p : throw Err.NotFound("The property definition " + id + " does not exist.");

        public IEnumerable<ValueListItem> ItemsOf(int valueList)
        {
            switch (valueList)
            {
                case ClassesList: return Classes.Values.Select(c => new ValueListItem { ID = c.ID, ValueListID = valueList, Name = c.Name, ItemGUID = c.GUID });
                case WorkflowsList: return Workflows.Values.Select(w => new ValueListItem { ID = w.Workflow.ID, ValueListID = valueList, Name = w.Workflow.Name, ItemGUID = w.GUID });
                case StatesList: return Workflows.Values.SelectMany(w => w.States.Select(s => new ValueListItem { ID = s.ID, ValueListID = valueList, Name = s.Name, ItemGUID = s.GUID, HasOwner = true, OwnerID = w.Workflow.ID }));
                case TransitionsList: return Workflows.Values.SelectMany(w => w.StateTransitions.Select(s => new ValueListItem { ID = s.ID, ValueListID = valueList, Name = s.Name, HasOwner = true, OwnerID = w.Workflow.ID }));
                case UsersList: return Users.Values.Select(u => new ValueListItem { ID = u.Account.ID, ValueListID = valueList, Name = string.IsNullOrEmpty(u.Login.FullName) ? u.Login.AccountName : u.Login.FullName, Deleted = !u.Account.Enabled });
                case GroupsList: return Groups.Values.Select(g => new ValueListItem { ID = g.UserGroup.ID, ValueListID = valueList, Name = g.UserGroup.Name });
            }
            if (ObjectTypes.TryGetValue(valueList, out var ot) && ot.ObjectType.RealObjectType)
                return Objects.Values.Where(o => o.Type == valueList).Select(o => new ValueListItem { ID = o.ID, ValueListID = valueList, Name = Title(o, o.Latest ?? o.CheckedOut), Deleted = o.Deleted, ItemGUID = o.Guid, DisplayID = o.ID.ToString() });
            return ValueListItems.TryGetValue(valueList, out var l) ? l : Enumerable.Empty<ValueListItem>();
        }

        public string DisplayName(int valueList, int item)
        {
            if (valueList < 0 && valueList != -1) return item.ToString();
            var vi = ItemsOf(valueList).FirstOrDefault(i => i.ID == item);
            return vi?.Name ?? item.ToString();
        }

        /// <summary>Copies the properties and fills the display values of lookups.</summary>
        public PropertyValues Resolve(PropertyValues props)
        {
            var result = props.Clone();
            foreach (var pv in result)
            {
                var raw = pv.TypedValue?.RawValue;
                if (raw == null) continue;
                int valueList = PropertyDefs.TryGetValue(pv.PropertyDef, out var pd) ? pd.PropertyDef.ValueList : 0;
                IEnumerable<Lookup> lookups = raw is Lookup l ? new[] { l } : raw is Lookups ls ? (IEnumerable<Lookup>)ls : Enumerable.Empty<Lookup>();
                foreach (var lk in lookups)
                {
                    if (valueList > 0 || pv.PropertyDef == 46)
                    {
                        lk.ObjectType = pv.PropertyDef == 46 ? 0 : valueList;
                        lk.DisplayValue = DisplayName(lk.ObjectType, lk.Item);
                        var target = GetObject(lk.ObjectType, lk.Item, false);
                        if (target != null) { lk.Deleted = target.Deleted; lk.ItemGUID = target.Guid; lk.DisplayID = target.ID.ToString(); }
                        else if (lk.DisplayID == null) lk.DisplayID = lk.Item.ToString();   // built-in lists (classes, users, ...): the id as text
                    }
                }
            }
            return result;
        }

        public string Title(StoredObject o, StoredVersion v)
        {
            if (v == null) return "";
            var t = v.Properties.SearchForPropertyEx(0, true)?.TypedValue;
            return t == null || t.IsNULL() ? "" : t.GetValueAsLocalizedText();
        }

        public int ClassOf(StoredVersion v) => v?.Properties.SearchForPropertyEx(100, true)?.TypedValue?.GetLookupID() ?? -1;

        public ObjectVersion ToObjectVersion(StoredObject o, StoredVersion v)
        {
            var latest = o.Latest;
            return new ObjectVersion
            {
                ObjVer = new ObjVer { Type = o.Type, ID = o.ID, Version = v.Version },
                Title = Title(o, v),
                Class = ClassOf(v),
                ObjectGUID = o.Guid,
                VersionGUID = v.VersionGuid,
                DisplayID = o.ID.ToString(),
                Files = FilesOf(v),
                SingleFile = v.Properties.SearchForPropertyEx(22, true)?.TypedValue?.RawValue is bool b && b,
                ObjectCheckedOut = o.CheckedOut != null,
                ThisVersionCheckedOut = o.CheckedOut == v,
                CheckedOutTo = o.CheckedOut != null ? o.CheckedOutTo : 0,
                CheckedOutToUserName = o.CheckedOut != null && Users.TryGetValue(o.CheckedOutTo, out var u) ? u.Login.AccountName : "",
                CheckedOutAtUtc = o.CheckedOutAt,
                Deleted = v.Deleted,
                CreatedUtc = o.Created,
                LastModifiedUtc = v.Modified,
                LatestCheckedInVersion = v == latest && o.CheckedOut == null,
                LatestCheckedInVersionNumber = latest?.Version ?? 0,
                VersionLabel = v.Properties.SearchForPropertyEx(29, true)?.TypedValue?.GetValueAsLocalizedText() ?? "",
                OriginalVaultGUID = vault.GetGUID(),
                HasAssignments = o.Type == 10
            };
        }

        public ObjectFiles FilesOf(StoredVersion v)
        {
            var f = new ObjectFiles();
            foreach (var x in v.Files) f.Add(-1, x.ToObjectFile());
            return f;
        }

        public StoredFile FindFile(int fileId, int fileVersion)
        {
            StoredFile best = null;
            foreach (var o in Objects.Values)
                foreach (var v in o.Versions.Concat(o.CheckedOut != null ? new[] { o.CheckedOut } : new StoredVersion[0]))
                    foreach (var f in v.Files)
                        if (f.ID == fileId && (fileVersion < 0 ? (best == null || f.Version > best.Version) : f.Version == fileVersion))
                            best = f;
            return best ?? throw Err.NotFound("The file " + fileId + "-" + fileVersion + " does not exist.");
        }

        /// <summary>Fills the automatic properties and the title before a version is stored.</summary>
        public void Complete(StoredObject o, StoredVersion v, bool isNew)
        {
            var now = DateTime.UtcNow;
            var user = vault.CurrentLoggedInUserID;
            void Set(int pd, MFDataType dt, object value) { var pv = new PropertyValue { PropertyDef = pd }; pv.TypedValue.SetValue(dt, value); v.Properties.SetOrAdd(pv); }
            if (isNew)
            {
                Set(20, MFDataType.MFDatatypeTimestamp, o.Created);
                Set(25, MFDataType.MFDatatypeLookup, user);
            }
            Set(21, MFDataType.MFDatatypeTimestamp, now);
            Set(23, MFDataType.MFDatatypeLookup, user);
            v.Modified = now;
            if (v.Properties.IndexOf(22) < 0) Set(22, MFDataType.MFDatatypeBoolean, false);
            if (v.Properties.IndexOf(100) < 0)
            {
                var cls = Classes.Values.FirstOrDefault(c => c.ObjectType == o.Type);
                if (cls != null) Set(100, MFDataType.MFDatatypeLookup, cls.ID);
            }
            // Title: the class's name property.
            var classId = ClassOf(v);
            if (Classes.TryGetValue(classId, out var ca) && ca.NamePropertyDef != 0)
            {
                var np = v.Properties.SearchForPropertyEx(ca.NamePropertyDef, true);
                if (np != null) Set(0, MFDataType.MFDatatypeText, Resolve(new PropertyValues { }.With(np)).Item(1).TypedValue.GetValueAsLocalizedText());
            }
            if (v.Properties.IndexOf(0) < 0)
                Set(0, MFDataType.MFDatatypeText, v.Files.Count == 1 ? v.Files[0].Title : "");
            // Workflow follows the state and the class's forced workflow.
            if (Classes.TryGetValue(classId, out var cw) && cw.Workflow > 0 && cw.ForceWorkflow)
            {
                var wf = v.Properties.SearchForPropertyEx(38, true);
                if (wf == null || wf.TypedValue.IsNULL()) Set(38, MFDataType.MFDatatypeLookup, cw.Workflow);
            }
            var stateProp = v.Properties.SearchForPropertyEx(39, true);
            var wfProp = v.Properties.SearchForPropertyEx(38, true);
            if (stateProp != null && !stateProp.TypedValue.IsNULL() && (wfProp == null || wfProp.TypedValue.IsNULL()))
            {
                var owner = Workflows.Values.FirstOrDefault(w => w.States.Any(s => s.ID == stateProp.TypedValue.GetLookupID()));
                if (owner != null) Set(38, MFDataType.MFDatatypeLookup, owner.Workflow.ID);
            }
            else if (wfProp != null && !wfProp.TypedValue.IsNULL() && (stateProp == null || stateProp.TypedValue.IsNULL()))
            {
                if (Workflows.TryGetValue(wfProp.TypedValue.GetLookupID(), out var w) && w.States.Count > 0)
                    Set(39, MFDataType.MFDatatypeLookup, w.States[1].ID);
            }
        }

        public NamedValues GetNvs(MFNamedValueType type, string ns)
        {
            var k = (int)type + "|" + (ns ?? "");
            if (!Nvs.TryGetValue(k, out var n)) Nvs[k] = n = new NamedValues();
            return n;
        }
    }

    internal static partial class PropertyValuesHelper
    {
        public static PropertyValues With(this PropertyValues pvs, PropertyValue pv) { pvs.Add(-1, pv); return pvs; }
    }
}
