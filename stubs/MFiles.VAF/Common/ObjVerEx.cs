// Stand-in for MFiles.VAF.Common.ObjVerEx: an object version of the (in-memory) vault with its
// properties loaded lazily; property reads/changes, saving, check-out/in, references and
// placeholder expansion, all done through the MFilesAPI stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class ObjVerEx : IEquatable<ObjVerEx>
    {
        private ObjectVersion info;
        private PropertyValues properties;

        public ObjVerEx() { }
        public ObjVerEx(Vault vault, ObjVer objVer)
        {
            Vault = vault ?? throw new ArgumentNullException(nameof(vault));
            ObjVer = (objVer ?? throw new ArgumentNullException(nameof(objVer))).Clone();
        }
        public ObjVerEx(Vault vault, ObjectVersion objectVersion) : this(vault, objectVersion?.ObjVer) { info = objectVersion; }
        public ObjVerEx(Vault vault, ObjectVersionAndProperties ovap) : this(vault, ovap?.ObjVer ?? ovap?.VersionData?.ObjVer)
        {
            info = ovap.VersionData;
            properties = ovap.Properties?.Clone();
        }
        public ObjVerEx(Vault vault, ObjectVersion objectVersion, PropertyValues props) : this(vault, objectVersion) { properties = props?.Clone(); }
        public ObjVerEx(Vault vault, Lookup lookup) : this(vault, new ObjVer { Type = lookup.ObjectType, ID = lookup.Item, Version = lookup.Version }) { }
        public ObjVerEx(Vault vault, ObjID objID, int version = -1) : this(vault, new ObjVer { Type = objID.Type, ID = objID.ID, Version = version }) { }
        public ObjVerEx(Vault vault, int objType, int objID, int version = -1) : this(vault, new ObjVer { Type = objType, ID = objID, Version = version }) { }

        // Set by EventHandlerEnvironment for change events.
        internal ObjectVersion EnvironmentPreviousVersion { get; set; }
        internal MFEventHandlerType? EnvironmentEventType { get; set; }

        public Vault Vault { get; set; }
        /// <summary>The object version; version -1 (latest) is fixed to the real number on first load.</summary>
        public ObjVer ObjVer { get; private set; }
        public ObjID ObjID => new ObjID { Type = ObjVer.Type, ID = ObjVer.ID };
        public int Type => ObjVer.Type;
        public int ObjectType => ObjVer.Type;
        public int ID => ObjVer.ID;
        public int Version { get { EnsureInfo(); return ObjVer.Version; } }

        /// <summary>The ObjectVersion (metadata without properties).</summary>
        public ObjectVersion Info { get { EnsureInfo(); return info; } }

        /// <summary>The properties (a working copy: SetProperty changes it, SaveProperties writes it).</summary>
        public PropertyValues Properties
        {
            get
            {
                if (properties == null)
                {
                    EnsureInfo();
                    properties = Vault.ObjectPropertyOperations.GetProperties(ObjVer).Clone();
                }
                return properties;
            }
            set => properties = value;
        }

        public int Class => HasProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass)
            ? GetLookupID((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass) : Info.Class;
        public string Title => Info?.Title;
        public string DisplayID => Info?.DisplayID;
        public int Workflow => GetLookupID((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow);
        public int State => GetLookupID((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState);
        public bool IsDeleted => Info?.Deleted ?? false;
        public bool IsDestroyed
        {
            get { try { Vault.ObjectOperations.GetObjectInfo(ObjVer, false); return false; } catch (Exception) { return true; } }
        }
        public bool IsCheckedOut => Info?.ObjectCheckedOut ?? false;
        public bool IsFirstVersion => Version <= 1;
        /// <summary>True when this is the version checked out to the current user (the one that can be changed).</summary>
        public bool CanModify => !IsDeleted && IsCheckedOut && Info.CheckedOutTo == Vault.CurrentLoggedInUserID && ObjVer.Version > Info.LatestCheckedInVersionNumber;
        public ObjID OriginalObjID => ObjID;
        public bool IsInitialized() => Vault != null && ObjVer != null;
        public static ObjVerEx Latest(Vault vault, ObjID objID) => objID == null ? null : new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(objID, true));
        public void AssertCheckedOut() { if (!Vault.ObjectOperations.IsObjectCheckedOut(ObjID)) throw new InvalidOperationException("The object " + ObjID + " is not checked out."); }
        public bool BeginRequireCheckedOut(int userID = -1) => StartRequireCheckedOut();
        public PropertyValue CreateProperty(MFIdentifier prop, object value)
        {
            var id = PropID(prop);
            var dt = Vault.PropertyDefOperations.GetPropertyDef(id).DataType;
            var pv = MakeValue(id, dt, value is IEnumerable<ObjVerEx> objs ? objs.Where(o => o != null).Select(o => o.ID).ToArray() : value);
            SetProperty(pv);
            return pv;
        }
        public ObjectVersionPermissions Permissions => Vault.ObjectOperations.GetObjectPermissions(ObjVer);
        public ObjectFiles Files => Info?.Files;

        /// <summary>The versions of the object, newest first.</summary>
        public IEnumerable<ObjVerEx> History => Vault.ObjectOperations.GetHistory(ObjID).Select(v => new ObjVerEx(Vault, v)).OrderByDescending(v => v.ObjVer.Version).ToList();

        /// <summary>The previous version (from the event when there is one), or null for the first version.</summary>
        public ObjVerEx PreviousVersion
        {
            get
            {
                if (EnvironmentPreviousVersion?.ObjVer != null) return new ObjVerEx(Vault, EnvironmentPreviousVersion.ObjVer);
                var prev = Vault.ObjectOperations.GetHistory(ObjID).Where(v => v.ObjVer.Version < Version).OrderByDescending(v => v.ObjVer.Version).FirstOrDefault();
                return prev == null ? null : new ObjVerEx(Vault, prev);
            }
        }

        /// <summary>True when the workflow state differs from the previous version's (or the first version has a state).</summary>
        public bool IsEnteringState
        {
            get
            {
                var state = State;
                if (state <= 0) return false;
                var prev = PreviousVersion;
                if (prev == null) return true;
                return prev.State != state;
            }
        }

        public void Refresh()
        {
            info = null; properties = null;
            EnsureInfo(true);
        }

        private void EnsureInfo(bool latest = false)
        {
            if (info != null && ObjVer.Version >= 0) return;
            info = Vault.ObjectOperations.GetObjectInfo(ObjVer, latest || ObjVer.Version < 0);
            ObjVer = info.ObjVer.Clone();
        }

        // ----- properties -----
        private int PropID(MFIdentifier prop)
        {
            if (prop is null) return -1;
            if (!prop.IsIDAvailable || !string.IsNullOrEmpty(prop.Alias)) prop.TryResolve(Vault, typeof(PropertyDef));
            return prop.IsIDAvailable ? prop.ID : -1;
        }

        public PropertyValue GetProperty(MFIdentifier prop)
        {
            var id = PropID(prop);
            return id < 0 ? null : Properties.SearchForPropertyEx(id, true);
        }
        public PropertyValue GetProperty(MFBuiltInPropertyDef prop) => GetProperty((int)prop);
        public PropertyValue GetProperty(int prop) => GetProperty(new MFIdentifier(prop));
        public bool TryGetProperty(MFIdentifier prop, out PropertyValue value) { value = GetProperty(prop); return value != null; }
        public bool HasProperty(MFIdentifier prop) => GetProperty(prop) != null;
        public bool HasProperty(MFBuiltInPropertyDef prop) => HasProperty((int)prop);
        public bool HasProperty(int prop) => HasProperty(new MFIdentifier(prop));
        public bool HasValue(MFIdentifier prop) { var p = GetProperty(prop); return p != null && !p.TypedValue.IsNULL(); }

        public string GetPropertyText(MFIdentifier prop) => GetProperty(prop)?.TypedValue?.DisplayValue ?? string.Empty;
        public string GetPropertyText(MFBuiltInPropertyDef prop) => GetPropertyText((int)prop);
        public string GetPropertyText(int prop) => GetPropertyText(new MFIdentifier(prop));

        public int GetLookupID(MFIdentifier prop)
        {
            var p = GetProperty(prop);
            if (p == null || p.TypedValue.IsNULL()) return -1;
            try { return p.TypedValue.GetLookupID(); } catch (Exception) { return -1; }
        }

        public Lookups GetLookups(MFIdentifier prop)
        {
            var p = GetProperty(prop);
            if (p == null || p.TypedValue.IsNULL()) return new Lookups();
            if (p.TypedValue.DataType == MFDataType.MFDatatypeMultiSelectLookup) return p.TypedValue.GetValueAsLookups();
            if (p.TypedValue.DataType == MFDataType.MFDatatypeLookup) { var l = new Lookups(); l.Add(-1, p.TypedValue.GetValueAsLookup()); return l; }
            return new Lookups();
        }

        public void SetProperty(PropertyValue pv)
        {
            if (pv == null) return;
            var i = Properties.IndexOf(pv.PropertyDef);
            if (i > 0) Properties.Remove(i);
            Properties.Add(-1, pv.Clone());
        }
        public void SetProperty(MFIdentifier prop, MFDataType dataType, object value) => SetProperty(MakeValue(PropID(prop), dataType, value));
        public void SetProperty(MFBuiltInPropertyDef prop, MFDataType dataType, object value) => SetProperty((int)prop, dataType, value);
        public void SetProperty(int prop, MFDataType dataType, object value) => SetProperty(new MFIdentifier(prop), dataType, value);

        public void RemoveProperty(MFIdentifier prop)
        {
            var i = Properties.IndexOf(PropID(prop));
            if (i > 0) Properties.Remove(i);
        }
        public void RemoveProperty(MFBuiltInPropertyDef prop) => RemoveProperty((int)prop);
        public void RemoveProperty(int prop) => RemoveProperty(new MFIdentifier(prop));

        public void AddLookup(MFIdentifier prop, ObjVer objVer, bool exactVersion = false)
        {
            var p = GetProperty(prop) ?? new PropertyValue { PropertyDef = PropID(prop) };
            var lookups = GetLookups(prop);
            if (lookups.Any(l => l.Item == objVer.ID && l.ObjectType == objVer.Type)) return;
            lookups.Add(-1, new Lookup { ObjectType = objVer.Type, Item = objVer.ID, Version = exactVersion ? objVer.Version : -1 });
            p.TypedValue.SetValueToMultiSelectLookup(lookups);
            SetProperty(p);
        }
        public void AddLookup(MFIdentifier prop, int item) => AddLookup(prop, new ObjVer { Type = -1, ID = item, Version = -1 });

        private static PropertyValue MakeValue(int propId, MFDataType dataType, object value)
        {
            var pv = new PropertyValue { PropertyDef = propId };
            if (value is Lookup l && dataType == MFDataType.MFDatatypeLookup) pv.TypedValue.SetValueToLookup(l);
            else if (value is Lookups ls) pv.TypedValue.SetValueToMultiSelectLookup(ls);
            else if (value is TypedValue tv) pv.TypedValue = tv.Clone();
            else if (value == null) pv.TypedValue.SetValueToNULL(dataType);
            else pv.TypedValue.SetValue(dataType, value);
            return pv;
        }

        /// <summary>Writes all (working-copy) properties to the vault.</summary>
        public void SaveProperties(PropertyValues props = null)
        {
            // Given values are set over the object's current ones (the rest stay); none given saves the working set.
            if (props != null) foreach (PropertyValue pv in props) SetProperty(pv);
            var r = Vault.ObjectPropertyOperations.SetAllProperties(ObjVer, true, Properties);
            Accept(r);
        }
        /// <summary>Sets one property in the vault at once.</summary>
        public void SaveProperty(PropertyValue pv)
        {
            SetProperty(pv);
            var r = Vault.ObjectPropertyOperations.SetProperty(ObjVer, pv);
            Accept(r);
        }
        public void SaveProperty(MFIdentifier prop, MFDataType dataType, object value) => SaveProperty(MakeValue(PropID(prop), dataType, value));
        public void SaveProperty(MFBuiltInPropertyDef prop, MFDataType dataType, object value) => SaveProperty((int)prop, dataType, value);
        public void SaveProperty(int prop, MFDataType dataType, object value) => SaveProperty(new MFIdentifier(prop), dataType, value);

        private void Accept(ObjectVersionAndProperties r)
        {
            if (r == null) { Refresh(); return; }
            ObjVer = (r.ObjVer ?? r.VersionData.ObjVer).Clone();
            info = r.VersionData;
            properties = r.Properties?.Clone();
        }

        public void SetModifiedBy(int userID)
        {
            var tv = new TypedValue(); tv.SetValue(MFDataType.MFDatatypeLookup, userID);
            Accept(Vault.ObjectPropertyOperations.SetLastModificationInfoAdmin(ObjVer, true, tv, false, null));
        }
        public void SetCreatedBy(int userID)
        {
            var tv = new TypedValue(); tv.SetValue(MFDataType.MFDatatypeLookup, userID);
            Accept(Vault.ObjectPropertyOperations.SetCreationInfoAdmin(ObjVer, true, tv, false, null));
        }

        public void SetWorkflowState(MFIdentifier workflow, MFIdentifier state, MFIdentifier transition = null, string comment = null)
        {
            if (workflow is not null && !workflow.IsIDAvailable) workflow.TryResolve(Vault, typeof(Workflow));
            if (state is not null && !state.IsIDAvailable) state.TryResolve(Vault, typeof(State));
            var ws = new ObjectVersionWorkflowState { ObjVer = ObjVer.Clone(), VersionComment = comment };
            if (workflow is not null && workflow.IsIDAvailable) ws.Workflow.SetValue(MFDataType.MFDatatypeLookup, workflow.ID);
            if (state is not null && state.IsIDAvailable) ws.State.SetValue(MFDataType.MFDatatypeLookup, state.ID);
            Accept(Vault.ObjectPropertyOperations.SetWorkflowState(ObjVer, ws));
        }

        // ----- check-out / check-in -----
        public void CheckOut() { var v = Vault.ObjectOperations.CheckOut(ObjID); info = null; properties = null; ObjVer = v.ObjVer.Clone(); info = v; }
        public void CheckIn(string comments = null, int userID = -1)
        {
            if (properties != null) SaveProperties();
            var v = Vault.ObjectOperations.CheckInEx(ObjVer, comments, userID);
            ObjVer = v.ObjVer.Clone(); info = v; properties = null;
        }
        public void ForceUndoCheckout() { var v = Vault.ObjectOperations.ForceUndoCheckout(ObjVer); ObjVer = v.ObjVer.Clone(); info = v; properties = null; }
        /// <summary>
        /// In this stub, UndoCheckout always goes through the forced undo. The M-Files API's
        /// ObjectOperations.UndoCheckout, the separate non-forced call, is never used here.
        /// </summary>
        public void UndoCheckout() => ForceUndoCheckout();

        /// <summary>Checks the object out if it is not; returns true when this call checked it out.</summary>
        public bool StartRequireCheckedOut()
        {
            if (Vault.ObjectOperations.IsObjectCheckedOut(ObjID))
            {
                var latest = Vault.ObjectOperations.GetLatestObjVer(ObjID, true);
                if (latest.Version != ObjVer.Version) { ObjVer = latest.Clone(); info = null; properties = null; }
                return false;
            }
            CheckOut();
            return true;
        }
        /// <summary>Checks the object in when StartRequireCheckedOut checked it out (after saving the working properties).</summary>
        public void EndRequireCheckedOut(bool checkedOut, int userID = -1)
        {
            if (!checkedOut) { if (properties != null && Info.ThisVersionCheckedOut) SaveProperties(); return; }
            CheckIn(null, userID);
        }
        public void EndRequireCheckedOut(bool checkedOut, EventHandlerEnvironment env) => EndRequireCheckedOut(checkedOut, env?.CurrentUserID ?? -1);

        public void Delete() { Vault.ObjectOperations.DeleteObject(ObjID); Refresh(); }
        public void Undelete() { Vault.ObjectOperations.UndeleteObject(ObjID); Refresh(); }
        public void Destroy() => Vault.ObjectOperations.DestroyObject(ObjID, true, -1);

        // ----- references -----
        public ObjVerEx GetDirectReference(MFIdentifier prop)
        {
            var l = GetLookups(prop).FirstOrDefault(x => x != null);
            return l == null ? null : Latest(Vault, l);
        }

        private static ObjVerEx Latest(Vault vault, Lookup l)
        {
            var objType = l.ObjectType;
            return new ObjVerEx(vault, new ObjVer { Type = objType, ID = l.Item, Version = l.Version });
        }

        /// <summary>The objects the lookups of the property (or of every object-type lookup property) point at. removeDeleted drops
        /// deleted ones, removeMissing drops lookups to objects that do not exist (brokenReferences keeps them as bare
        /// ObjVerEx), latestVersion reads each at its latest version instead of the version the lookup names.</summary>
        public List<ObjVerEx> GetDirectReferences(MFIdentifier prop, bool removeDeleted = true, bool removeMissing = true, bool latestVersion = true, bool brokenReferences = false)
        {
            var result = new List<ObjVerEx>();
            IEnumerable<PropertyValue> props = prop is null
                ? Properties.Where(p => p.TypedValue.DataType == MFDataType.MFDatatypeLookup || p.TypedValue.DataType == MFDataType.MFDatatypeMultiSelectLookup)
                : new[] { GetProperty(prop) }.Where(p => p != null);
            foreach (var p in props)
                foreach (var l in GetLookups(p.PropertyDef))
                {
                    if (l == null) continue;
                    if (!IsObjectTypeLookup(p.PropertyDef)) continue;
                    var o = new ObjVerEx(Vault, new ObjVer { Type = ObjectTypeOfProperty(p.PropertyDef), ID = l.Item, Version = latestVersion ? -1 : l.Version });
                    bool deleted;
                    try { deleted = o.IsDeleted; }
                    catch (Exception)
                    {
                        if (removeMissing && !brokenReferences) continue;
                        result.Add(o); continue;
                    }
                    if (removeDeleted && deleted) continue;
                    result.Add(o);
                }
            return result;
        }
        /// <summary>As above, filtered by object type and class; recursive follows the property again from each object found.</summary>
        public List<ObjVerEx> GetDirectReferences(MFIdentifier prop, MFIdentifier objType, MFIdentifier objClass, bool recursive)
        {
            var list = GetDirectReferences(prop);
            if (recursive)
            {
                var seen = new HashSet<string>(list.Select(o => o.ObjID.ToString())) { ObjID.ToString() };
                var frontier = list;
                while (frontier.Count > 0)
                {
                    var next = frontier.SelectMany(o => o.GetDirectReferences(prop)).Where(o => seen.Add(o.ObjID.ToString())).ToList();
                    list.AddRange(next);
                    frontier = next;
                }
            }
            if (objType is not null) { objType.TryResolve(Vault, typeof(ObjType)); list = list.Where(o => o.Type == objType.ID).ToList(); }
            if (objClass is not null) { objClass.TryResolve(Vault, typeof(ObjectClass)); list = list.Where(o => o.Class == objClass.ID).ToList(); }
            return list;
        }
        public List<ObjVerEx> GetDirectReferences() => GetDirectReferences(null);

        /// <summary>Objects that refer to this one (through the given property, or any).</summary>
        public List<ObjVerEx> GetIndirectReferences(MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null)
        {
            var rel = Vault.ObjectOperations.GetRelationships(ObjVer, MFRelationshipsMode.MFRelationshipsModeToThisObject);
            var list = rel.Select(v => new ObjVerEx(Vault, new ObjVer { Type = v.ObjVer.Type, ID = v.ObjVer.ID, Version = -1 })).ToList();
            var pid = prop is null ? -1 : PropID(prop);
            if (pid >= 0) list = list.Where(o => o.GetLookups(pid).Any(l => l != null && l.Item == ID)).ToList();
            if (objType is not null) { objType.TryResolve(Vault, typeof(ObjType)); list = list.Where(o => o.Type == objType.ID).ToList(); }
            if (objClass is not null) { objClass.TryResolve(Vault, typeof(ObjectClass)); list = list.Where(o => o.Class == objClass.ID).ToList(); }
            return list.GroupBy(o => o.ObjID.ToString()).Select(g => g.First()).ToList();
        }

        /// <summary>Follows a chain of lookup properties ("PD.Alias1.PD.Alias2", ids or aliases separated by '/' or one identifier).</summary>
        public List<ObjVerEx> ExpandReferenceTree(MFIdentifier prop, bool latest = true) => GetDirectReferences(prop, true, true, latest);
        public List<ObjVerEx> ExpandReferenceTree(string expression, bool latest = true)
        {
            var current = new List<ObjVerEx> { this };
            foreach (var part in (expression ?? "").Split(new[] { '/', '>' }, StringSplitOptions.RemoveEmptyEntries))
                current = current.SelectMany(o => o.GetDirectReferences(new MFIdentifier(part.Trim()), true, true, latest)).ToList();
            return current;
        }

        private bool IsObjectTypeLookup(int propDef)
        {
            try { var pd = Vault.PropertyDefOperations.GetPropertyDef(propDef); return pd.BasedOnValueList && ObjectTypeOfProperty(propDef) >= 0; }
            catch (Exception) { return false; }
        }
        private int ObjectTypeOfProperty(int propDef)
        {
            try
            {
                var pd = Vault.PropertyDefOperations.GetPropertyDef(propDef);
                var ot = Vault.ObjectTypeOperations.GetObjectType(pd.ValueList);
                return ot.RealObjectType ? ot.ID : -1;
            }
            catch (Exception) { return -1; }
        }

        // ----- placeholders -----
        private static readonly Regex Placeholder = new Regex(@"%([A-Za-z_]+(?:\{[^}]*\}|[0-9]+)?(?:\.[A-Za-z_]+(?:\{[^}]*\}|[0-9]+)?)*)%", RegexOptions.Compiled);

        /// <summary>Replaces %OBJID%, %OBJVER%, %OBJVERSTR%, %OBJTYPE%, %TITLE%, %DISPLAYID%, %VERSION%, %INTERNALID%, %EXTERNALID%,
        /// %CURRENT_DATE%, %PROPERTY_123% / %PROPERTY_{Alias}% (chains joined with '.') in the text
        /// (returnEmptyIfNotFound: an unresolved placeholder becomes empty, else it stays; removeBreaklines: line breaks in the
        /// result become spaces; getRawForLookups: lookup values give the item IDs instead of their names.)</summary>
        public string ExpandPlaceholderText(string text, bool returnEmptyIfNotFound = true, bool removeBreaklines = false, bool getRawForLookups = false)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            var result = Placeholder.Replace(text, m =>
            {
                var value = ResolvePlaceholder(m.Groups[1].Value, getRawForLookups);
                if (value == null) return returnEmptyIfNotFound ? string.Empty : m.Value;
                return value;
            });
            return removeBreaklines ? Regex.Replace(result, @"\r\n|\r|\n", " ") : result;
        }

        private string ResolvePlaceholder(string expr, bool rawLookups = false)
        {
            switch (expr.ToUpperInvariant())
            {
                case "OBJID": case "INTERNALID": return ID.ToString(CultureInfo.InvariantCulture);
                case "OBJTYPE": return Type.ToString(CultureInfo.InvariantCulture);
                case "OBJVER": return ObjVer.Type + "-" + ObjVer.ID + "-" + Version;
                case "OBJVERSTR": return "(" + ObjVer.Type + "-" + ObjVer.ID + "-" + Version + ")";   // Fenleno.ExtensionKit.Modules.DataTransfer's export id: "(type-id-version)"
                case "VERSION": return Version.ToString(CultureInfo.InvariantCulture);
                case "TITLE": case "OBJTITLE": return Title;
                case "DISPLAYID": case "EXTERNALID": return string.IsNullOrEmpty(DisplayID) ? ID.ToString(CultureInfo.InvariantCulture) : DisplayID;
                case "CURRENT_DATE": return DateTime.Now.ToString("d", CultureInfo.CurrentCulture);
                case "VAULTGUID": return Vault.GetGUID();
            }
            var parts = Regex.Split(expr, @"\.(?![^{]*\})");   // dots inside {alias} belong to the alias
            var objs = new List<ObjVerEx> { this };
            for (int i = 0; i < parts.Length; i++)
            {
                var m = Regex.Match(parts[i], @"^PROPERTY_(?:\{([^}]*)\}|([0-9]+))$", RegexOptions.IgnoreCase);
                if (!m.Success) return null;
                MFIdentifier id = m.Groups[1].Success ? new MFIdentifier(m.Groups[1].Value) : new MFIdentifier(int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
                if (i == parts.Length - 1)
                    return string.Join("; ", objs.Select(o => rawLookups && o.GetProperty(id)?.TypedValue is TypedValue tv
                            && (tv.DataType == MFDataType.MFDatatypeLookup || tv.DataType == MFDataType.MFDatatypeMultiSelectLookup)
                        ? string.Join("; ", tv.GetValueAsLookups().Select(l => l.Item.ToString(CultureInfo.InvariantCulture)))
                        : o.GetPropertyText(id)).Where(s => !string.IsNullOrEmpty(s)));
                objs = objs.SelectMany(o => o.GetDirectReferences(id)).ToList();
            }
            return null;
        }

        /// <summary>Expands a template with the placeholder engine; the result carries the values of each placeholder.</summary>
        public MFiles.VAF.Placeholders.ExpandedPlaceholderTemplate ExpandPlaceholders(string template, MFiles.VAF.Placeholders.PlaceholderTemplateSettings settings = null)
            => new MFiles.VAF.Placeholders.PlaceholderEnvironment().Expand(template, this, settings);

        public override string ToString() => Title ?? ObjVer?.ToString();
        /// <summary>Equal when both name the same object type, ID and version (a latest -1 is compared as the version it resolves to);
        /// the hash code uses the type and ID only, so it stays when -1 is resolved.</summary>
        public bool Equals(ObjVerEx other) => ReferenceEquals(this, other) || other is not null && ObjVer is not null && other.ObjVer is not null
            && Type == other.Type && ID == other.ID && (ObjVer.Version == other.ObjVer.Version || (ObjVer.Version < 0 || other.ObjVer.Version < 0) && Version == other.Version);
        public override bool Equals(object obj) => Equals(obj as ObjVerEx);
        public override int GetHashCode() => ObjVer?.ObjID.GetHashCode() ?? 0;
        public static ObjVerEx Parse(Vault vault, string objVerString)
        {
            // "(type-id-version)" separates its numbers with '-': only a leading '-' is a minus sign.
            var nums = Regex.Matches(objVerString ?? "", @"(?:^|[^0-9-]|(?<=[0-9])-)(-?[0-9]+)").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
            if (nums.Length < 2) throw new FormatException("Not an object version: " + objVerString);
            var n = nums.Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return new ObjVerEx(vault, n[0], n[1], n.Length > 2 ? n[2] : -1);
        }
    }
}
