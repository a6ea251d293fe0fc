// Stand-in for the object operations of the M-Files COM API (MFilesAPI): create, check out/in, properties, files,
// delete/destroy, history, permissions, searches; each raising the server's events (see the stand-in contract).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MFilesAPI
{
    public partial class VaultObjectOperations : VaultOperationsBase
    {
        internal VaultObjectOperations(Vault v) : base(v) { }
        private int depth;

        internal ObjectVersion OV(StoredObject o, StoredVersion v) => S.ToObjectVersion(o, v);

        internal ObjectVersionAndProperties OVP(StoredObject o, StoredVersion v) =>
            new ObjectVersionAndProperties { ObjVer = new ObjVer { Type = o.Type, ID = o.ID, Version = v.Version }, VersionData = OV(o, v), Properties = S.Resolve(v.Properties), Vault = vault };

        private void Guard()
        {
            if (depth > 25) throw Err.Fail("Too many nested object operations (an event handler keeps changing the object).");
        }

        private static int StateOf(StoredVersion v) => v?.Properties.SearchForPropertyEx(39, true)?.TypedValue?.GetLookupID() ?? -1;

        /// <summary>Runs the check-in of a checked-out working copy with its events; rolls back on a failing Before handler.</summary>
        internal ObjectVersion CommitCheckIn(StoredObject o, bool isNew)
        {
            Guard();
            depth++;
            try
            {
                var work = o.CheckedOut;
                var snapshot = work.Copy(work.Version);
                var previous = o.Latest;
                var prevOv = previous != null ? OV(o, previous) : null;
                try
                {
                    if (isNew) vault.Raise(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize, OV(o, o.CheckedOut), null);
                    vault.Raise(MFEventHandlerType.MFEventHandlerBeforeCheckInChanges, OV(o, o.CheckedOut), prevOv);
                    int oldState = StateOf(previous), newState = StateOf(o.CheckedOut);
                    if (newState > 0 && newState != oldState)
                        vault.Raise(MFEventHandlerType.MFEventHandlerStateAction, OV(o, o.CheckedOut), prevOv, a => { a.PreviousStateID = oldState; a.StateID = newState; });
                    vault.Raise(MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize, OV(o, o.CheckedOut), prevOv);
                }
                catch
                {
                    if (isNew) S.Objects.Remove(VaultStore.Key(o.Type, o.ID));
                    else if (o.CheckedOut != null) o.CheckedOut = snapshot;
                    throw;
                }
                var committed = o.CheckedOut ?? work;
                S.Complete(o, committed, isNew);
                o.Versions.Add(committed);
                o.CheckedOut = null;
                o.CheckedOutTo = 0;
                var result = OV(o, committed);
                if (isNew) vault.Raise(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize, result, null);
                vault.Raise(MFEventHandlerType.MFEventHandlerAfterCheckInChanges, OV(o, committed), prevOv);
                vault.Raise(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize, OV(o, committed), prevOv);
                return OV(o, o.Find(committed.Version));
            }
            finally { depth--; }
        }

        /// <summary>Applies a change to an object: to its working copy when checked out, else in a new version (checked in at once).</summary>
        internal StoredVersion Modify(ObjVer objVer, Action<StoredObject, StoredVersion> change, out StoredObject obj)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            obj = o;
            if (o.CheckedOut != null)
            {
                change(o, o.CheckedOut);
                return o.CheckedOut;
            }
            var latest = o.Latest ?? throw Err.NotFound("The object " + objVer + " has no version.");
            o.CheckedOut = latest.Copy(latest.Version + 1);
            o.CheckedOutTo = vault.CurrentLoggedInUserID;
            o.CheckedOutAt = DateTime.UtcNow;
            try { change(o, o.CheckedOut); }
            catch { o.CheckedOut = null; o.CheckedOutTo = 0; throw; }
            var version = o.CheckedOut.Version;
            CommitCheckIn(o, false);
            return o.Find(version);
        }

        private StoredObject Create(int objectType, PropertyValues properties, SourceObjectFiles sourceFiles, AccessControlList acl, bool? singleFile)
        {
            if (!S.ObjectTypes.TryGetValue(objectType, out var ot) || !ot.ObjectType.RealObjectType)
                throw Err.NotFound("The object type " + objectType + " does not exist.");
            var o = new StoredObject { Type = objectType, ID = S.NewObjectId(objectType), Acl = acl?.Clone() ?? new AccessControlList() };
            var v = new StoredVersion { Version = 1 };
            if (properties != null) foreach (var p in properties) v.Properties.SetOrAdd(p);
            if (sourceFiles != null)
                foreach (var f in sourceFiles)
                    v.Files.Add(new StoredFile { ID = S.NewFileId(), Version = 1, Title = f.Title ?? "", Extension = (f.Extension ?? "").TrimStart('.'), Content = File.ReadAllBytes(f.SourceFilePath) });
            if (singleFile.HasValue) { var pv = new PropertyValue { PropertyDef = 22 }; pv.TypedValue.SetValue(MFDataType.MFDatatypeBoolean, singleFile.Value); v.Properties.SetOrAdd(pv); }
            o.CheckedOut = v;
            o.CheckedOutTo = vault.CurrentLoggedInUserID;
            o.CheckedOutAt = DateTime.UtcNow;
            S.Complete(o, v, true);
            S.Objects[VaultStore.Key(o.Type, o.ID)] = o;
            return o;
        }

        private ObjectVersionAndProperties CreateAndMaybeCheckIn(int objectType, PropertyValues properties, SourceObjectFiles sourceFiles, bool? sfd, bool checkIn, AccessControlList acl)
        {
            var o = Create(objectType, properties, sourceFiles, acl, sfd);
            if (checkIn)
            {
                CommitCheckIn(o, true);
                return OVP(o, o.Latest);
            }
            Guard();
            depth++;
            try
            {
                try { vault.Raise(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize, OV(o, o.CheckedOut), null); }
                catch { S.Objects.Remove(VaultStore.Key(o.Type, o.ID)); throw; }
                vault.Raise(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize, OV(o, o.CheckedOut), null);
            }
            finally { depth--; }
            return OVP(o, o.CheckedOut);
        }

        public ObjectVersionAndProperties CreateNewObject(int objectType, PropertyValues properties, SourceObjectFiles sourceObjectFiles = null, AccessControlList accessControlList = null)
            => CreateAndMaybeCheckIn(objectType, properties, sourceObjectFiles, null, false, accessControlList);

        public ObjectVersionAndProperties CreateNewObjectEx(int objectType, PropertyValues properties, SourceObjectFiles sourceObjectFiles = null, bool sfd = false, bool checkIn = true, AccessControlList accessControlList = null)
            => CreateAndMaybeCheckIn(objectType, properties, sourceObjectFiles, sfd, checkIn, accessControlList);

        public int CreateNewObjectExQuick(int objectType, PropertyValues properties, SourceObjectFiles sourceObjectFiles = null, bool sfd = false, bool checkIn = true, AccessControlList accessControlList = null)
            => CreateAndMaybeCheckIn(objectType, properties, sourceObjectFiles, sfd, checkIn, accessControlList).ObjVer.ID;

        public ObjectVersionAndProperties CreateNewSFDObject(int objectType, PropertyValues properties, SourceObjectFile sourceObjectFile, bool checkIn, AccessControlList accessControlList = null)
        {
            var files = new SourceObjectFiles();
            files.Add(-1, sourceObjectFile);
            return CreateAndMaybeCheckIn(objectType, properties, files, true, checkIn, accessControlList);
        }

        public ObjectVersion CheckOut(ObjID objID)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            if (o.CheckedOut != null)
            {
                if (o.CheckedOutTo != vault.CurrentLoggedInUserID) throw Err.Fail("The object " + objID + " is already checked out to another user.");
                return OV(o, o.CheckedOut);
            }
            var latest = o.Latest;
            vault.Raise(MFEventHandlerType.MFEventHandlerBeforeCheckOut, OV(o, latest));
            o.CheckedOut = latest.Copy(latest.Version + 1);
            o.CheckedOutTo = vault.CurrentLoggedInUserID;
            o.CheckedOutAt = DateTime.UtcNow;
            var result = OV(o, o.CheckedOut);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterCheckOut, result);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize, OV(o, o.CheckedOut));
            return result;
        }

        public ObjectVersion CheckIn(ObjVer objVer)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            if (o.CheckedOut == null) throw Err.Fail("The object " + objVer + " is not checked out.");
            return CommitCheckIn(o, o.Versions.Count == 0);
        }

        public ObjectVersion CheckInEx(ObjVer objVer, string comments = null, int userId = -1)
        {
            if (!string.IsNullOrEmpty(comments))
                vault.ObjectPropertyOperations.SetProperty(objVer, Comment(comments));
            return CheckIn(objVer);
        }

        private static PropertyValue Comment(string text) { var pv = new PropertyValue { PropertyDef = 33 }; pv.TypedValue.SetValue(MFDataType.MFDatatypeMultiLineText, text); return pv; }

        public ObjectVersion UndoCheckout(ObjVer objVer)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            if (o.CheckedOut == null) throw Err.Fail("The object " + objVer + " is not checked out.");
            vault.Raise(MFEventHandlerType.MFEventHandlerBeforeUndoCheckOut, OV(o, o.CheckedOut));
            o.CheckedOut = null;
            o.CheckedOutTo = 0;
            if (o.Latest == null) { S.Objects.Remove(VaultStore.Key(o.Type, o.ID)); return null; }
            var result = OV(o, o.Latest);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterUndoCheckOut, result);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterUndoCheckOutFinalize, OV(o, o.Latest));
            return result;
        }

        /// <summary>
        /// This is plain UndoCheckout here, so no extra permission is checked. In M-Files this call
        /// can also undo another user's checkout and requires the right to force undo checkout.
        /// </summary>
        public ObjectVersion ForceUndoCheckout(ObjVer objVer) => UndoCheckout(objVer);

        public bool IsObjectCheckedOut(ObjID objID, bool updateFromServer = false) => S.GetObject(objID.Type, objID.ID).CheckedOut != null;

        public bool IsObjectCheckedOutToThisUserOnThisComputer(ObjID objID, bool updateFromServer = false)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            return o.CheckedOut != null && o.CheckedOutTo == vault.CurrentLoggedInUserID;
        }

        public ObjVer GetLatestObjVer(ObjID objID, bool allowCheckedOut = false, bool updateFromServer = false)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            var v = allowCheckedOut && o.CheckedOut != null ? o.CheckedOut : (o.Latest ?? o.CheckedOut);
            return new ObjVer { Type = o.Type, ID = o.ID, Version = v.Version };
        }

        public ObjectVersionAndProperties GetLatestObjectVersionAndProperties(ObjID objID, bool allowCheckedOut, bool updateFromServer = false)
            => GetObjectVersionAndProperties(GetLatestObjVer(objID, allowCheckedOut));

        public ObjectVersion GetObjectInfo(ObjVer objVer, bool latestVersion, bool updateFromServer = false)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            var v = latestVersion ? (o.CheckedOut ?? o.Latest) : S.GetVersion(objVer, out _);
            return OV(o, v);
        }

        public ObjectVersionAndProperties GetObjectVersionAndProperties(ObjVer objVer, bool updateFromServer = false)
        {
            var v = S.GetVersion(objVer, out var o);
            return OVP(o, v);
        }

        public ObjectVersionAndPropertiesOfMultipleObjects GetObjectVersionAndPropertiesOfMultipleObjects(ObjVers objVers, bool latestVersions = false, bool allowMissingObjectVersions = false, bool updateFromServer = false, bool notForDisplay = false)
        {
            var r = new ObjectVersionAndPropertiesOfMultipleObjects();
            foreach (var ov in objVers)
            {
                try { r.Add(-1, latestVersions ? GetLatestObjectVersionAndProperties(ov.ObjID, true) : GetObjectVersionAndProperties(ov)); }
                catch (System.Runtime.InteropServices.COMException) when (allowMissingObjectVersions) { r.Add(-1, null); }
            }
            return r;
        }

        public ObjectVersions GetHistory(ObjID objID)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            var r = new ObjectVersions();
            foreach (var v in o.Versions.AsEnumerable().Reverse()) r.Add(-1, OV(o, v));
            return r;
        }

        public ObjID GetObjIDByGUID(string guid)
        {
            var o = S.Objects.Values.FirstOrDefault(x => SameGuid(x.Guid, guid)) ?? throw Err.NotFound("The object " + guid + " does not exist.");
            return o.ObjID;
        }

        public string GetObjectGUID(ObjID objID) => S.GetObject(objID.Type, objID.ID).Guid;

        public ObjectVersion SetSingleFileObject(ObjVer objVer, bool singleFile)
        {
            var v = Modify(objVer, (o, w) =>
            {
                if (singleFile && w.Files.Count != 1) throw Err.Fail("A single-file document must have exactly one file.");
                var pv = new PropertyValue { PropertyDef = 22 }; pv.TypedValue.SetValue(MFDataType.MFDatatypeBoolean, singleFile); w.Properties.SetOrAdd(pv);
            }, out var obj);
            return OV(obj, v);
        }

        public ObjectVersion DeleteObject(ObjID objID)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            if (o.CheckedOut != null) throw Err.Fail("The object " + objID + " is checked out.");
            var ov = OV(o, o.Latest);
            vault.Raise(MFEventHandlerType.MFEventHandlerBeforeDeleteObject, ov);
            var v = o.Latest.Copy(o.Latest.Version + 1);
            v.Deleted = true;
            o.Versions.Add(v);
            var result = OV(o, v);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterDeleteObject, result, ov);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterDeleteFinalize, OV(o, v), ov);
            return result;
        }

        public ObjectVersion RemoveObject(ObjID objID) => DeleteObject(objID);

        public ObjectVersion UndeleteObject(ObjID objID)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            if (!o.Deleted) return OV(o, o.Latest);
            var ov = OV(o, o.Latest);
            vault.Raise(MFEventHandlerType.MFEventHandlerBeforeUndeleteObject, ov);
            var v = o.Latest.Copy(o.Latest.Version + 1);
            v.Deleted = false;
            o.Versions.Add(v);
            var result = OV(o, v);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterUndeleteObject, result, ov);
            return result;
        }

        public void DestroyObject(ObjID objID, bool destroyAllVersions, int objectVersion)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            var ov = OV(o, o.CheckedOut ?? o.Latest);
            vault.Raise(MFEventHandlerType.MFEventHandlerBeforeDestroyObject, ov);
            if (destroyAllVersions) S.Objects.Remove(VaultStore.Key(o.Type, o.ID));
            else
            {
                if (o.Latest?.Version == objectVersion || o.Versions.Count <= 1) throw Err.Fail("The latest version of an object cannot be destroyed alone.");
                o.Versions.RemoveAll(v => v.Version == objectVersion);
            }
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterDestroyObject, ov);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterDestroy, ov);
        }

        public void DestroyObjects(ObjIDs objIDs) { foreach (var id in objIDs) DestroyObject(id, true, -1); }

        public ObjectVersion RollbackObject(ObjID objID, int rollbackToVersion)
        {
            var o = S.GetObject(objID.Type, objID.ID);
            var old = o.Find(rollbackToVersion) ?? throw Err.NotFound("Version " + rollbackToVersion);
            var v = Modify(o.Latest != null ? new ObjVer { Type = o.Type, ID = o.ID, Version = o.Latest.Version } : objID.ToObjVer(), (x, w) => { w.Properties = old.Properties.Clone(); w.Files = old.Files.Select(f => f.Copy()).ToList(); }, out var obj);
            return OV(obj, v);
        }

        public ObjectVersion ChangePermissionsToACL(ObjVer objVer, AccessControlList acl, bool changePermissionsOfLatestVersion)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            o.Acl = acl?.Clone() ?? new AccessControlList();
            return OV(o, o.CheckedOut ?? o.Latest);
        }

        public ObjectVersionPermissions GetObjectPermissions(ObjVer objVer)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            return new ObjectVersionPermissions { AccessControlList = o.Acl.Clone(), ObjVer = objVer.Clone() };
        }

        /// <summary>Objects this object refers to (from) and objects referring to it (to).</summary>
        public ObjectVersions GetRelationships(ObjVer objVer, MFRelationshipsMode mode = MFRelationshipsMode.MFRelationshipsModeAll)
        {
            var src = S.GetVersion(objVer, out var o);
            var r = new ObjectVersions();
            var seen = new HashSet<string>();
            void AddObj(StoredObject x) { if (x != null && seen.Add(VaultStore.Key(x.Type, x.ID)) && !x.Deleted) r.Add(-1, OV(x, x.CheckedOut ?? x.Latest)); }
            if (mode != MFRelationshipsMode.MFRelationshipsModeToThisObject)
                foreach (var (type, id) in RealLookups(src))
                    AddObj(S.GetObject(type, id, false));
            if (mode != MFRelationshipsMode.MFRelationshipsModeFromThisObject)
                foreach (var other in S.Objects.Values.ToList())
                {
                    var ov = other.CheckedOut ?? other.Latest;
                    if (ov != null && RealLookups(ov).Any(t => t.Item1 == o.Type && t.Item2 == o.ID)) AddObj(other);
                }
            return r;
        }

        internal IEnumerable<(int, int)> RealLookups(StoredVersion v)
        {
            foreach (var pv in v.Properties)
            {
                if (pv.PropertyDef == 100 || pv.PropertyDef == 38 || pv.PropertyDef == 39) continue;
                int list = pv.PropertyDef == 46 ? 0 : S.PropertyDefs.TryGetValue(pv.PropertyDef, out var pd) ? pd.PropertyDef.ValueList : -1;
                if (list < 0 || !S.ObjectTypes.TryGetValue(list, out var ot) || !ot.ObjectType.RealObjectType) continue;
                var raw = pv.TypedValue?.RawValue;
                if (raw is Lookup l) yield return (list, l.Item);
                else if (raw is Lookups ls) foreach (var x in ls) yield return (list, x.Item);
            }
        }

        public ObjectVersions GetCollectionMembers(ObjVer objVer)
        {
            var v = S.GetVersion(objVer, out _);
            var r = new ObjectVersions();
            var members = v.Properties.SearchForPropertyEx(46, true)?.TypedValue?.GetValueAsLookups();
            if (members != null) foreach (var m in members) { var x = S.GetObject(0, m.Item, false); if (x != null) r.Add(-1, OV(x, x.CheckedOut ?? x.Latest)); }
            return r;
        }
    }

    public static partial class ObjIDStubHelpers
    {
        internal static ObjVer ToObjVer(this ObjID id) => new ObjVer { Type = id.Type, ID = id.ID, Version = -1 };
    }

    public partial class VaultObjectPropertyOperations : VaultOperationsBase
    {
        internal VaultObjectPropertyOperations(Vault v) : base(v) { }
        private VaultObjectOperations Ops => vault.ObjectOperations;

        public PropertyValues GetProperties(ObjVer objVer, bool updateFromServer = true) => S.Resolve(S.GetVersion(objVer, out _).Properties);

        public PropertyValue GetProperty(ObjVer objVer, int propertyDef) => GetProperties(objVer).SearchForProperty(propertyDef);

        public PropertyValuesOfMultipleObjects GetPropertiesOfMultipleObjects(ObjVers objVers)
        {
            var r = new PropertyValuesOfMultipleObjects();
            foreach (var ov in objVers) r.Add(-1, GetProperties(ov));
            return r;
        }

        private ObjectVersionAndProperties Change(ObjVer objVer, Action<StoredVersion> change)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            if (o.CheckedOut != null)
            {
                var before = Ops.OV(o, o.CheckedOut);
                vault.Raise(MFEventHandlerType.MFEventHandlerBeforeSetProperties, before);
                change(o.CheckedOut);
                S.Complete(o, o.CheckedOut, o.Versions.Count == 0);
                vault.Raise(MFEventHandlerType.MFEventHandlerAfterSetProperties, Ops.OV(o, o.CheckedOut), before);
                return Ops.OVP(o, o.CheckedOut);
            }
            var v = Ops.Modify(objVer, (x, w) => change(w), out var obj);
            return Ops.OVP(obj, v);
        }

        public ObjectVersionAndProperties SetProperty(ObjVer objVer, PropertyValue propertyValue) => Change(objVer, w => w.Properties.SetOrAdd(propertyValue));

        public ObjectVersionAndProperties SetProperties(ObjVer objVer, PropertyValues propertyValues) => Change(objVer, w => { foreach (var p in propertyValues) w.Properties.SetOrAdd(p); });

        public ObjectVersionAndProperties SetAllProperties(ObjVer objVer, bool allowModifyingCheckedInObject, PropertyValues propertyValues)
        {
            var o = S.GetObject(objVer.Type, objVer.ID);
            if (o.CheckedOut == null && !allowModifyingCheckedInObject) throw Err.Fail("The object " + objVer + " is not checked out.");
            return Change(objVer, w =>
            {
                var keep = w.Properties.Where(p => p.PropertyDef == 20 || p.PropertyDef == 25).ToList();
                w.Properties = propertyValues.Clone();
                foreach (var k in keep) if (w.Properties.IndexOf(k.PropertyDef) < 0) w.Properties.Add(-1, k);
            });
        }

        public ObjectVersionAndProperties RemoveProperty(ObjVer objVer, int propertyDef) => Change(objVer, w => { var i = w.Properties.IndexOf(propertyDef); if (i > 0) w.Properties.Remove(i); });

        public ObjectVersionAndProperties SetLastModificationInfoAdmin(ObjVer objVer, bool updateLastModifiedBy, TypedValue lastModifiedBy, bool updateLastModified, TypedValue lastModifiedUtc)
        {
            var v = S.GetVersion(objVer, out var o);
            if (updateLastModifiedBy && lastModifiedBy != null) v.Properties.SetOrAdd(new PropertyValue { PropertyDef = 23, TypedValue = lastModifiedBy });
            if (updateLastModified && lastModifiedUtc != null)
            {
                v.Properties.SetOrAdd(new PropertyValue { PropertyDef = 21, TypedValue = lastModifiedUtc });
                if (lastModifiedUtc.RawValue is DateTime d) v.Modified = d;
            }
            return Ops.OVP(o, v);
        }

        public ObjectVersionAndProperties SetCreationInfoAdmin(ObjVer objVer, bool updateCreatedBy, TypedValue createdBy, bool updateCreated, TypedValue createdUtc)
        {
            var v = S.GetVersion(objVer, out var o);
            if (updateCreatedBy && createdBy != null) v.Properties.SetOrAdd(new PropertyValue { PropertyDef = 25, TypedValue = createdBy });
            if (updateCreated && createdUtc != null) { v.Properties.SetOrAdd(new PropertyValue { PropertyDef = 20, TypedValue = createdUtc }); if (createdUtc.RawValue is DateTime d) o.Created = d; }
            return Ops.OVP(o, v);
        }

        public ObjectVersionWorkflowState GetWorkflowState(ObjVer objVer, bool updateFromServer = false)
        {
            var props = GetProperties(objVer);
            var ws = new ObjectVersionWorkflowState { ObjVer = objVer.Clone() };
            var wf = props.SearchForPropertyEx(38, true); if (wf != null) ws.Workflow = wf.TypedValue.Clone(); else ws.Workflow.SetValueToNULL(MFDataType.MFDatatypeLookup);
            var st = props.SearchForPropertyEx(39, true); if (st != null) ws.State = st.TypedValue.Clone(); else ws.State.SetValueToNULL(MFDataType.MFDatatypeLookup);
            return ws;
        }

        public ObjectVersionAndProperties SetWorkflowState(ObjVer objVer, ObjectVersionWorkflowState state)
        {
            var values = new PropertyValues();
            if (state.Workflow != null && !state.Workflow.IsNULL()) values.Add(-1, new PropertyValue { PropertyDef = 38, TypedValue = state.Workflow });
            if (state.State != null && !state.State.IsNULL()) values.Add(-1, new PropertyValue { PropertyDef = 39, TypedValue = state.State });
            if (!string.IsNullOrEmpty(state.VersionComment)) { var c = new PropertyValue { PropertyDef = 33 }; c.TypedValue.SetValue(MFDataType.MFDatatypeMultiLineText, state.VersionComment); values.Add(-1, c); }
            return SetProperties(objVer, values);
        }

        public ObjectVersionAndProperties SetWorkflowStateEx(ObjVer objVer, ObjectVersionWorkflowState state) => SetWorkflowState(objVer, state);

        public ObjectVersionAndProperties SetVersionComment(ObjVer objVer, PropertyValue versionComment) => SetProperty(objVer, versionComment);
    }

    public partial class FileDownloadSession
    {
        public int DownloadID { get; set; }
        public long FileSize { get; set; }
        public int FileSize32 => (int)FileSize;
    }

    public partial class VaultObjectFileOperations : VaultOperationsBase
    {
        internal VaultObjectFileOperations(Vault v) : base(v) { }
        private readonly Dictionary<int, byte[]> downloads = new Dictionary<int, byte[]>();
        private readonly Dictionary<int, MemoryStream> uploads = new Dictionary<int, MemoryStream>();
        private int nextSession = 1;

        private StoredVersion Working(ObjVer objVer, out StoredObject o)
        {
            o = S.GetObject(objVer.Type, objVer.ID);
            if (o.CheckedOut == null) throw Err.Fail("The object " + objVer + " must be checked out to change its files.");
            return o.CheckedOut;
        }

        public ObjectFiles GetFiles(ObjVer objVer) => S.FilesOf(S.GetVersion(objVer, out _));

        public ObjectFiles GetFilesForModificationInEventHandler(ObjVer objVer) => GetFiles(objVer);

        public FileVer AddFile(ObjVer objVer, string title, string extension, string sourcePath)
        {
            var w = Working(objVer, out var o);
            var f = new StoredFile { ID = S.NewFileId(), Version = w.Version, Title = title ?? "", Extension = (extension ?? "").TrimStart('.'), Content = File.ReadAllBytes(sourcePath) };
            w.Files.Add(f);
            vault.Raise(MFEventHandlerType.MFEventHandlerAfterAddFile, S.ToObjectVersion(o, w));
            return new FileVer { ID = f.ID, Version = f.Version };
        }

        public FileVer AddEmptyFile(ObjVer objVer, string title, string extension)
        {
            var w = Working(objVer, out _);
            var f = new StoredFile { ID = S.NewFileId(), Version = w.Version, Title = title ?? "", Extension = (extension ?? "").TrimStart('.') };
            w.Files.Add(f);
            return new FileVer { ID = f.ID, Version = f.Version };
        }

        public ObjectVersion RemoveFile(ObjVer objVer, FileVer fileVer)
        {
            var w = Working(objVer, out var o);
            vault.Raise(MFEventHandlerType.MFEventHandlerBeforeRemoveFileFinalize, S.ToObjectVersion(o, w));
            if (w.Files.RemoveAll(f => f.ID == fileVer.ID) == 0) throw Err.NotFound("The file " + fileVer + " is not in " + objVer + ".");
            return S.ToObjectVersion(o, w);
        }

        public ObjectVersion RenameFile(ObjVer objVer, FileVer fileVer, string title, string extension, bool updateNameOfSingleFileDocument = true)
        {
            var w = Working(objVer, out var o);
            var f = w.Files.FirstOrDefault(x => x.ID == fileVer.ID) ?? throw Err.NotFound("The file " + fileVer + " is not in " + objVer + ".");
            f.Title = title ?? f.Title; f.Extension = (extension ?? f.Extension).TrimStart('.'); f.Version = w.Version; f.Changed = DateTime.UtcNow;
            return S.ToObjectVersion(o, w);
        }

        public void UploadFile(int fileId, int fileVersion, string sourcePath)
        {
            foreach (var o in S.Objects.Values.Where(x => x.CheckedOut != null))
            {
                var f = o.CheckedOut.Files.FirstOrDefault(x => x.ID == fileId);
                if (f == null) continue;
                f.Content = File.ReadAllBytes(sourcePath);
                f.Version = o.CheckedOut.Version;
                f.Changed = DateTime.UtcNow;
                return;
            }
            throw Err.Fail("The file " + fileId + " does not belong to a checked-out object.");
        }

        public void DownloadFile(int fileId, int fileVersion, string targetPath) => File.WriteAllBytes(targetPath, S.FindFile(fileId, fileVersion).Content);

        /// <summary>
        /// The format argument is ignored here, so the native bytes are always written; in M-Files,
        /// DownloadFileEx with the PDF format delivers the file converted to PDF.
        /// </summary>
        public void DownloadFileEx(int fileId, int fileVersion, string targetPath, MFFileFormat format) => DownloadFile(fileId, fileVersion, targetPath);

        public FileDownloadSession DownloadFileInBlocks_Begin(int fileId, int fileVersion) => DownloadFileInBlocks_BeginEx(fileId, fileVersion, MFFileFormat.MFFileFormatNative);

        /// <summary>
        /// As with DownloadFileEx, the format is ignored and the session always holds the native
        /// content.
        /// </summary>
        public FileDownloadSession DownloadFileInBlocks_BeginEx(int fileId, int fileVersion, MFFileFormat format)
        {
            var content = S.FindFile(fileId, fileVersion).Content;
            var id = nextSession++;
            downloads[id] = content;
            return new FileDownloadSession { DownloadID = id, FileSize = content.LongLength };
        }

        public byte[] DownloadFileInBlocks_ReadBlock(int downloadId, int blockSize, long offset)
        {
            if (!downloads.TryGetValue(downloadId, out var content)) throw Err.NotFound("Download session " + downloadId);
            var n = (int)Math.Max(0, Math.Min(blockSize, content.LongLength - offset));
            var r = new byte[n];
            Array.Copy(content, offset, r, 0, n);
            if (offset + n >= content.LongLength) downloads.Remove(downloadId);
            return r;
        }

        public int UploadFileBlockBegin() { var id = nextSession++; uploads[id] = new MemoryStream(); return id; }
        public void UploadFileBlock(int uploadId, int blockSize, long offset, byte[] content) { var s = uploads[uploadId]; s.Position = offset; s.Write(content, 0, blockSize); }
        public void UploadFileCommit(int uploadId, int fileId, int fileVersion, long fileSize)
        {
            var tmp = Path.GetTempFileName();
            try { File.WriteAllBytes(tmp, uploads[uploadId].ToArray()); uploads.Remove(uploadId); UploadFile(fileId, fileVersion, tmp); }
            finally { File.Delete(tmp); }
        }

        /// <summary>
        /// The file content is never touched here, and the call only returns the object version; in
        /// M-Files this call writes the object's metadata into the document file itself.
        /// </summary>
        public ObjectVersion UpdateMetadataInFile(ObjVer objVer, int fileId = -1, bool suppressExceptions = false) => S.ToObjectVersion(S.GetObject(objVer.Type, objVer.ID), S.GetVersion(objVer, out _));

        /// <summary>Converts a file to PDF (as a separate file or in place). Only PDF sources are handled here; others fail or stay.</summary>
        public ObjectVersion ConvertToPDF(ObjVer objVer, int fileId, bool storeAsSeparateFile, bool overwriteExistingFile, bool pdfA, bool failOnUnsupportedSourceFiles)
        {
            var w = Working(objVer, out var o);
            var f = w.Files.FirstOrDefault(x => x.ID == fileId) ?? throw Err.NotFound("The file " + fileId + " is not in " + objVer + ".");
            if (!string.Equals(f.Extension, "pdf", StringComparison.OrdinalIgnoreCase))
            {
                if (failOnUnsupportedSourceFiles) throw Err.Fail("The server's PDF conversion is not available here (file type ." + f.Extension + ").");
                return S.ToObjectVersion(o, w);
            }
            // Here a PDF source stored in place is left unchanged, and a separate file is only a
            // copy of the PDF. The pdfA flag is ignored. M-Files converts supported non-PDF
            // sources on the server, and can produce PDF/A.
            if (storeAsSeparateFile)
            {
                var existing = w.Files.FirstOrDefault(x => x != f && x.Title == f.Title && string.Equals(x.Extension, "pdf", StringComparison.OrdinalIgnoreCase));
                if (existing != null && !overwriteExistingFile) throw Err.Fail("The PDF file " + f.Title + ".pdf already exists.");
                if (existing != null) w.Files.Remove(existing);
                var copy = f.Copy(); copy.ID = S.NewFileId(); copy.Version = w.Version;
                w.Files.Add(copy);
            }
            return S.ToObjectVersion(o, w);
        }

        /// <summary>
        /// This stub writes a copy of the file under the system temp folder on each call and
        /// returns that path. M-Files returns the file's path in the default view of its virtual
        /// drive, so changes written to this temp copy never reach the vault here.
        /// </summary>
        public string GetPathInDefaultView(ObjID objID, int objectVersion, int fileId, int fileVersion, int latestSpecificBehavior = 0, bool updateFromServer = false)
        {
            var f = S.FindFile(fileId, fileVersion);
            var path = Path.Combine(Path.GetTempPath(), "MFilesStub", vault.GetGUID().Trim('{', '}'), objID.Type + "-" + objID.ID, f.Title + (string.IsNullOrEmpty(f.Extension) ? "" : "." + f.Extension));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, f.Content);
            return path;
        }

        public long GetFileSize(FileVer fileVer) => S.FindFile(fileVer.ID, fileVer.Version).Content.LongLength;
    }

    public partial class VaultObjectSearchOperations : VaultOperationsBase
    {
        internal VaultObjectSearchOperations(Vault v) : base(v) { }

        public ObjectSearchResults SearchForObjectsByConditions(SearchConditions conditions, MFSearchFlags searchFlags, bool sortResults)
            => SearchForObjectsByConditionsEx(conditions, searchFlags, sortResults, 0, 0);

        public ObjectSearchResults SearchForObjectsByConditionsEx(SearchConditions conditions, MFSearchFlags searchFlags, bool sortResults, int maxResultCount = 0, int searchTimeoutInSeconds = 0)
        {
            var r = new ObjectSearchResults();
            foreach (var hit in Run(conditions, searchFlags))
            {
                if (maxResultCount > 0 && r.Count >= maxResultCount) { r.MoreResults = true; break; }
                r.Add(-1, hit);
            }
            if (sortResults)
            {
                var sorted = r.OrderBy(x => x.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
                r.list.Clear(); r.list.AddRange(sorted);
            }
            return r;
        }

        public ObjectSearchResults SearchForObjectsByString(string text, bool sortResults, MFFullTextSearchFlags flags = MFFullTextSearchFlags.MFFullTextSearchFlagsLookInMetaData)
        {
            var sc = new SearchConditions();
            var c = new SearchCondition();
            c.Expression.SetAnyFieldExpression(flags);
            c.ConditionType = MFConditionType.MFConditionTypeContains;
            c.TypedValue.SetValue(MFDataType.MFDatatypeText, text);
            sc.Add(-1, c);
            return SearchForObjectsByConditions(sc, MFSearchFlags.MFSearchFlagNone, sortResults);
        }

        public int GetObjectCountInSearch(SearchConditions conditions, MFSearchFlags searchFlags) => Run(conditions, searchFlags).Count();

        private IEnumerable<ObjectVersion> Run(SearchConditions conditions, MFSearchFlags flags)
        {
            conditions = conditions ?? new SearchConditions();
            bool deletedCondition = conditions.Any(c => c.Expression.Type == MFExpressionType.MFExpressionTypeStatusValue && !c.Expression.ObjectIdSegment && c.Expression.DataStatusValueType == MFStatusType.MFStatusTypeDeleted);
            foreach (var o in S.Objects.Values.OrderBy(x => x.Type).ThenBy(x => x.ID).ToList())
            {
                IEnumerable<StoredVersion> versions;
                if ((flags & MFSearchFlags.MFSearchFlagLookInAllVersions) != 0)
                    versions = o.Versions.Concat(o.CheckedOut != null && o.CheckedOutTo == vault.CurrentLoggedInUserID ? new[] { o.CheckedOut } : new StoredVersion[0]);
                else
                {
                    var v = o.CheckedOut != null && (o.CheckedOutTo == vault.CurrentLoggedInUserID || o.Latest == null) ? o.CheckedOut : o.Latest;
                    versions = v == null ? new StoredVersion[0] : new[] { v };
                }
                foreach (var v in versions)
                {
                    if (v.Deleted && !deletedCondition) continue;
                    if (conditions.All(c => Matches(o, v, c))) yield return S.ToObjectVersion(o, v);
                }
            }
        }

        private bool Matches(StoredObject o, StoredVersion v, SearchCondition c)
        {
            var e = c.Expression;
            var actual = new TypedValue();
            if (e.AnyField)
            {
                var props = S.Resolve(v.Properties);
                var wanted = c.TypedValue?.GetValueAsUnlocalizedText() ?? "";
                var words = wanted.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var texts = props.Select(p => p.TypedValue.GetValueAsLocalizedText()).Concat(v.Files.Select(f => f.Title)).ToList();
                if ((e.DataAnyFieldFTSFlags & MFFullTextSearchFlags.MFFullTextSearchFlagsLookInFileData) != 0)
                    texts.AddRange(v.Files.Select(f => { try { return System.Text.Encoding.UTF8.GetString(f.Content); } catch { return ""; } }));
                bool Has(string w) => texts.Any(t => t != null && t.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
                bool hit = words.Length == 0 || ((e.DataAnyFieldFTSFlags & MFFullTextSearchFlags.MFFullTextSearchFlagsTypeAnyWords) != 0 ? words.Any(Has) : words.All(Has));
                return c.ConditionType == MFConditionType.MFConditionTypeDoesNotContain ? !hit : hit;
            }
            if (e.ObjectIdSegment)
            {
                actual.SetValue(MFDataType.MFDatatypeInteger, e.DataObjectIDSegmentSegmentSize > 0 ? o.ID / e.DataObjectIDSegmentSegmentSize : o.ID);
                return ConditionEvaluator.Match(actual, c.ConditionType, c.TypedValue);
            }
            switch (e.Type)
            {
                case MFExpressionType.MFExpressionTypePropertyValue:
                    {
                        var pv = v.Properties.SearchForPropertyEx(e.DataPropertyValuePropertyDef, true);
                        actual = pv != null ? S.Resolve(new PropertyValues().With(pv)).Item(1).TypedValue : null;
                        if (actual != null && actual.RawValue is DateTime dt && c.TypedValue?.DataType == MFDataType.MFDatatypeDate)
                        { var d = new TypedValue(); d.SetValue(MFDataType.MFDatatypeDate, dt.Date); actual = d; }
                        return ConditionEvaluator.Match(actual, c.ConditionType, c.TypedValue);
                    }
                case MFExpressionType.MFExpressionTypeStatusValue:
                    switch (e.DataStatusValueType)
                    {
                        case MFStatusType.MFStatusTypeObjectTypeID: actual.SetValue(MFDataType.MFDatatypeLookup, o.Type); break;
                        case MFStatusType.MFStatusTypeObjectID: actual.SetValue(MFDataType.MFDatatypeInteger, o.ID); break;
                        case MFStatusType.MFStatusTypeObjectVersionID: actual.SetValue(MFDataType.MFDatatypeInteger, v.Version); break;
                        case MFStatusType.MFStatusTypeDeleted: actual.SetValue(MFDataType.MFDatatypeBoolean, v.Deleted); break;
                        case MFStatusType.MFStatusTypeExtID: actual.SetValue(MFDataType.MFDatatypeText, o.ID.ToString()); break;
                        case MFStatusType.MFStatusTypeCheckedOut: actual.SetValue(MFDataType.MFDatatypeBoolean, o.CheckedOut != null); break;
                        case MFStatusType.MFStatusTypeCheckedOutTo: actual.SetValue(MFDataType.MFDatatypeLookup, o.CheckedOut != null ? (object)o.CheckedOutTo : null); break;
                        default: return false;
                    }
                    if (c.TypedValue?.RawValue is bool && actual.RawValue is bool)
                        return ConditionEvaluator.Match(actual, c.ConditionType, c.TypedValue);
                    return ConditionEvaluator.Match(actual, c.ConditionType, c.TypedValue);
                default:
                    return false;
            }
        }
    }
}
