// Stand-in for the object classes of the M-Files COM API (MFilesAPI): ObjectVersion, ObjectVersionAndProperties,
// ObjectFile(s), FileVer, SourceObjectFile(s), ObjVers, ObjIDs, search results.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MFilesAPI
{
    public partial class ObjVers : MFCollection<ObjVer>
    {
        public ObjVers Clone() { var c = new ObjVers(); foreach (var o in list) c.list.Add(o.Clone()); return c; }
    }
    public partial class ObjVersClass : ObjVers { }

    public partial class ObjIDs : MFCollection<ObjID>
    {
        public ObjIDs Clone() { var c = new ObjIDs(); foreach (var o in list) c.list.Add(o.Clone()); return c; }
    }
    public partial class ObjIDsClass : ObjIDs { }

    public partial class FileVer
    {
        public int ID { get; set; }
        public int Version { get; set; } = -1;
        public void SetIDs(int id, int version) { ID = id; Version = version; }
        public FileVer Clone() => new FileVer { ID = ID, Version = Version };
        public override string ToString() => ID + "-" + Version;
    }
    public partial class FileVerClass : FileVer { }
    public partial class FileVers : MFCollection<FileVer> { }

    public partial class ObjectFile
    {
        public int ID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; } = "";
        public string Extension { get; set; } = "";
        public long LogicalSize { get; set; }
        public int LogicalSize_32bit => (int)Math.Min(int.MaxValue, LogicalSize);
        public DateTime ChangeTimeUtc { get; set; } = DateTime.UtcNow;
        public DateTime CreationTimeUtc { get; set; } = DateTime.UtcNow;
        public DateTime LastAccessTimeUtc { get; set; } = DateTime.UtcNow;
        public string FileGUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public FileVer FileVer => new FileVer { ID = ID, Version = Version };
        public FileVer FileVerEx => FileVer;
        public string GetNameForFileSystem() => string.IsNullOrEmpty(Extension) ? Title : Title + "." + Extension;
        public ObjectFile Clone() => (ObjectFile)MemberwiseClone();
        public override string ToString() => GetNameForFileSystem();
    }
    public partial class ObjectFileClass : ObjectFile { }

    public partial class ObjectFiles : MFCollection<ObjectFile>
    {
        public ObjectFile GetObjectFileByNameForFileSystem(string name) => list.FirstOrDefault(f => string.Equals(f.GetNameForFileSystem(), name, StringComparison.OrdinalIgnoreCase)) ?? throw Err.NotFound("File " + name);
        public int GetObjectFileIndexByNameForFileSystem(string name) { for (int i = 0; i < list.Count; i++) if (string.Equals(list[i].GetNameForFileSystem(), name, StringComparison.OrdinalIgnoreCase)) return i + 1; return -1; }
        public ObjectFile GetObjectFileByID(int id) => list.FirstOrDefault(f => f.ID == id) ?? throw Err.NotFound("File " + id);
    }
    public partial class ObjectFilesClass : ObjectFiles { }

    public partial class SourceObjectFile
    {
        public string SourceFilePath { get; set; }
        public string Title { get; set; } = "";
        public string Extension { get; set; } = "";
    }
    public partial class SourceObjectFileClass : SourceObjectFile { }

    public partial class SourceObjectFiles : MFCollection<SourceObjectFile>
    {
        public void AddFile(string title, string extension, string sourcePath) => Add(-1, new SourceObjectFile { Title = title, Extension = extension, SourceFilePath = sourcePath });
    }
    public partial class SourceObjectFilesClass : SourceObjectFiles { }

    public partial class ObjectVersion
    {
        public ObjVer ObjVer { get; set; } = new ObjVer();
        public string Title { get; set; } = "";
        public int Class { get; set; }
        public string ObjectGUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string VersionGUID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string DisplayID { get; set; } = "";
        /// <summary>
        /// In this stub DisplayIDAvailable gives the display ID text itself, unlike the M-Files
        /// API, where it is a Boolean that tells whether the display ID is available.
        /// </summary>
        public string DisplayIDAvailable => DisplayID;
        public ObjectFiles Files { get; set; } = new ObjectFiles();
        public int FilesCount => Files.Count;
        public bool SingleFile { get; set; }
        public bool ObjectCheckedOut { get; set; }
        public bool ThisVersionCheckedOut { get; set; }
        public int CheckedOutTo { get; set; }
        public string CheckedOutToUserName { get; set; } = "";
        public DateTime CheckedOutAtUtc { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime LastModifiedUtc { get; set; }
        public DateTime LastModifiedUtcEx => LastModifiedUtc;
        public DateTime AccessedByMeUtc { get; set; }
        public bool VisibleAfterOperation { get; set; } = true;
        public bool LatestCheckedInVersion { get; set; }
        public int LatestCheckedInVersionNumber { get; set; }
        public string VersionLabel { get; set; } = "";
        public string OriginalVaultGUID { get; set; } = "";
        public ObjID OriginalObjID => ObjVer.ObjID;
        public bool HasAssignments { get; set; }
        public bool IsStub { get; set; }
        public bool IsAccessedByMeValid { get; set; }
        public ObjectVersion Clone()
        {
            var c = (ObjectVersion)MemberwiseClone();
            c.ObjVer = ObjVer.Clone();
            var f = new ObjectFiles(); foreach (var x in Files) f.Add(-1, x.Clone()); c.Files = f;
            return c;
        }
    }
    public partial class ObjectVersionClass : ObjectVersion { }

    public partial class ObjectVersions : MFCollection<ObjectVersion>
    {
        public ObjVers GetAsObjVers() { var v = new ObjVers(); foreach (var o in list) v.Add(-1, o.ObjVer.Clone()); return v; }
    }

    public partial class ObjectVersionAndProperties
    {
        public ObjVer ObjVer { get; set; } = new ObjVer();
        public ObjectVersion VersionData { get; set; } = new ObjectVersion();
        public PropertyValues Properties { get; set; } = new PropertyValues();
        public Vault Vault { get; set; }
    }
    public partial class ObjectVersionAndPropertiesClass : ObjectVersionAndProperties { }

    public partial class ObjectVersionAndPropertiesOfMultipleObjects : MFCollection<ObjectVersionAndProperties> { }

    public partial class PropertyValuesOfMultipleObjects : MFCollection<PropertyValues> { }

    public partial class ObjectSearchResults : MFCollection<ObjectVersion>
    {
        public bool MoreResults { get; set; }
        public ObjVers ObjVers { get { var v = new ObjVers(); foreach (var o in list) v.Add(-1, o.ObjVer.Clone()); return v; } }
        public ObjectVersions GetAsObjectVersions() { var v = new ObjectVersions(); foreach (var o in list) v.Add(-1, o); return v; }
        public ObjectSearchResults Clone() { var c = new ObjectSearchResults { MoreResults = MoreResults }; c.list.AddRange(list); return c; }
    }
}
