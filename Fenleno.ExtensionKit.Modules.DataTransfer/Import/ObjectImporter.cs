/*
 * Imports objects into an M-Files vault from exported metadata files read through a connection,
 * with subclasses supplying LoadObject to parse each metadata text. For each identifier, the
 * metadata is loaded and optionally mapped, and its IDs are cleared. It is then turned into a
 * property builder from its own properties, file-attribute setters and static setters, and is
 * either created or matched against duplicates. Real lookup targets are imported recursively
 * first, and one dictionary per batch, keyed by source object ID string, maps each source object
 * to its vault ID so a referenced object is created once and updated afterwards. Files go through
 * temporary folders during creation, and source files are deleted only when the settings ask for
 * it.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import;

/// <summary>
/// Base for importers that differ only in how metadata text becomes a DTObject; reading, mapping,
/// property conversion, duplicate handling, file upload and source cleanup are shared here.
/// </summary>
public abstract class ObjectImporter : ObjectTransferBase<ObjectImportSettings>, IImporter
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Property IDs from source objects that are never copied into the builder;
    /// AddPropertyToPropertyBuilder returns early for any of these. The class is set directly from
    /// the object's class in ConvertProperties instead.
    /// </summary>
    private static readonly int[] reservedPropertyDefs =
    {
        (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass,
        (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCreated,
        (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified,
        (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject,
        40,
        (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy,
        24,
        (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCreatedBy,
        30, 31, 32, 89, 101
    };
    /// <summary>
    /// When false, CreateObject passes no files, so objects are created without content and
    /// documents are never single-file.
    /// </summary>
    public bool ImportObjectFiles { get; set; }
    /// <summary>
    /// When null, no duplicate lookup is done and every object not yet in the batch dictionary is
    /// created new.
    /// </summary>
    public DuplicateDetectionSettings? DuplicateDetectionSettings { get; set; }
    /// <summary>
    /// When set, each loaded object is passed through ObjectMapper before import.
    /// </summary>
    public MappingSettings? MappingSettings { get; set; }
    /// <summary>
    /// Extra property values computed from the source files of each identifier; null is treated as
    /// an empty list.
    /// </summary>
    public IEnumerable<ImportedObjectFileAttributeProperty>? FileAttributeProperties { get; set; }
    /// <summary>
    /// Fixed property values added to every imported object after its own and file-attribute
    /// properties; null is treated as an empty list.
    /// </summary>
    public IEnumerable<StaticPropertySetter>? StaticProperties { get; set; }
    /// <summary>
    /// Turns the raw metadata text into an object tree; returning null makes that identifier import
    /// nothing and count as unsuccessful.
    /// </summary>
    protected abstract DTObject? LoadObject(string metadata);
    
    /// <summary>
    /// Folder and transport settings go to the base class; the remaining arguments only set the
    /// public properties, which can be changed later.
    /// </summary>
    protected ObjectImporter(
        bool importObjectFiles, 
        string? folder,
        ObjectImportSettings? fileTransportSettings = null,
        DuplicateDetectionSettings? duplicateDetectionSettings = null, 
        MappingSettings? mappingSettings = null, 
        IEnumerable<ImportedObjectFileAttributeProperty>? fileAttributeProperties = null, 
        IEnumerable<StaticPropertySetter>? staticProperties = null
    ) : base(folder, fileTransportSettings)
    {
        ImportObjectFiles = importObjectFiles;
        DuplicateDetectionSettings = duplicateDetectionSettings;
        MappingSettings = mappingSettings;
        FileAttributeProperties = fileAttributeProperties;
        StaticProperties = staticProperties;
    }

    /// <summary>
    /// Imports each identifier in turn with one shared created dictionary, so an object referenced
    /// from several metadata files is created once and later updated. Exceptions for one identifier
    /// are logged and the loop moves on; the result is true when at least one identifier yielded an
    /// object, and false on null or empty input.
    /// </summary>
    public bool Import(Vault? vault, IEnumerable<string> identifiers)
    {
        var importObjects = identifiers?.ToList();
        if (importObjects == null || !importObjects.Any()) {
            return false;
        }

        var created = new Dictionary<string, int>();
        bool ok = false;
        foreach (var importObj in importObjects) {
            try {
                // Import is evaluated before ok so that it runs for every identifier; writing ok
                // first would short-circuit after the first success.
                ok = Import(vault, importObj, ref created) != null || ok;
            }
            catch (Exception e) {
                logger.Warn(e, "Error importing object {ImportObj} to M-Files.", importObj);
            }
        }

        return ok;
    }
    
    /// <summary>
    /// Wraps the single identifier in a list, so errors are logged and reported as false rather
    /// than thrown.
    /// </summary>
    public bool Import(Vault? vault, string identifier)
    {
        return Import(vault, new List<string> { identifier });
    }
    
    /// <summary>
    /// Resolves the metadata file for the identifier through the connection and throws
    /// ImportException for a missing folder, file name, connection or file, then loads, maps and
    /// imports the object. These exceptions are caught and logged by the batch overload.
    /// </summary>
    private ObjVerEx? Import(Vault? vault, string identifier, ref Dictionary<string, int> created)
    {
        string? metadataFolder = GetFolder(identifier);
        if (string.IsNullOrWhiteSpace(metadataFolder)) {
            throw new ImportException("Folder not set.");
        }

        var metadataFileName = GetMetadataFileName(identifier);
        if (string.IsNullOrWhiteSpace(metadataFileName)) {
            throw new ImportException("Metadata file name not set.");
        }

        if (Connection == null) {
            throw new ImportException("Connection not initialized.");
        }

        var filePath = Connection.CombinePaths(metadataFolder!, metadataFileName!);
        if (!Connection.FileExists(filePath)) {
            throw new ImportException($"Metadata file {filePath} not found.");
        }
        
        // Only a null read is rejected here; an empty string is passed on to LoadObject.
        var metadata = Connection.ReadAllText(filePath);
        if (metadata == null) {
            throw new ImportException($"Metadata file {filePath} is empty.");
        }
        
        var obj = LoadObject(metadata);
        if (MappingSettings != null) {
            var objMapper = new ObjectMapper(MappingSettings, vault);
            obj = objMapper.MapRealObject(obj);
        }
        var objVerEx  = Import(obj, vault, ref created, identifier);

        // Source files are deleted only after Import returned an object without throwing, so a
        // failed object keeps its files for a retry.
        if (objVerEx != null && Settings != null && Settings.DeleteAfterImport)
        {
            // Every file and folder tied to the identifier is deleted, not only the metadata file.
            var objectFiles = GetObjectFilesAndFolders(identifier);

            var filesAndFolders = objectFiles?.ToList();
            if (filesAndFolders != null)
            {
                Delete(filesAndFolders.ToArray());
            }
        }

        return objVerEx;
    }
    
    /// <summary>
    /// Imports the root object together with its lookup tree, then returns a fresh ObjVerEx for the
    /// root's new ID.
    /// </summary>
    private ObjVerEx? Import(DTObject? obj, Vault? vault, ref Dictionary<string, int> created, string? identifier)
    {
        // A metadata file that loads to null is not imported and yields null, which does not count
        // as success in the batch.
        if (obj == null) {
            return null;
        }

        if (obj.Type == null) {
            throw new ImportException("Object type not set.");
        }
        
        if (obj.Class == null) {
            throw new ImportException("Object class not set.");
        }

        // Unset IDs to ensure new IDs are set for import.
        obj.UnsetIDs();

        // The root is passed as itself; nested lookup imports carry the same root along.
        int id = Import(obj, obj,  vault, ref created, identifier);

        // The ObjVerEx is built at version 1 and then refreshed from the vault; a missing type ID
        // becomes -1.
        var ret = new ObjVerEx(vault, obj.Type?.Id ?? -1, id, 1);
        ret.Refresh();
        
        return ret;
    }

    /// <summary>
    /// Converts the properties first, which recursively imports real lookup targets, then creates
    /// the object or, when its key already has a vault ID from earlier in the batch, updates that
    /// object with the new properties. The resulting ID is written back to obj and returned.
    /// </summary>
    private int Import(DTObject obj, DTObject? root, Vault? vault, ref Dictionary<string, int> created, string? identifier)
    {
        if (obj == null) {
            throw new ImportException("Object type not set.");
        }

        var objType = obj.Type;
        if (objType == null) {
            throw new ImportException("Object type not set.");
        }
        
        if (!obj.RealObject) {
            throw new ImportException("Specified object " + obj.ObjVerString() + " is not a real object.");
        }

        // The source object ID string is the key in created, so two metadata files referencing the
        // same source object resolve to the same entry.
        var key = obj.ObjIdString();
        if (string.IsNullOrWhiteSpace(key)) {
            throw new ImportException("Invalid object.");
        }

        var properties = ConvertProperties(obj, root, vault, ref created, identifier);
        created ??= new Dictionary<string, int>();
        if (!created.ContainsKey(key))
        {
            CreateOrUpdateObject(obj, vault, created, properties, key);
        }
        else
        {
            ObjectHelpers.UpdateObject(vault, obj.Type?.Id ?? -1, created[key], properties);
        }
        
        // Every non-throwing path stores the key by here: CreateObject stores the new ID, and
        // UpdateDuplicate stores the duplicate's ID for Skip and Overwrite or the new ID for
        // CreateNew.
        var id = created[key];
        obj.SetID(id);

        return id;
    }

    /// <summary>
    /// Looks for a duplicate of the converted properties in the vault; with no detection settings
    /// or no match the object is created, otherwise the per-type duplicate behavior decides.
    /// </summary>
    private void CreateOrUpdateObject(DTObject obj, Vault? vault, Dictionary<string, int> created, MFPropertyValuesBuilder? properties, string key)
    {
        if (obj == null) 
        {
            throw new ImportException("Invalid object.");
        }
        
        if (obj.Type == null || obj.Type?.Id == null || string.IsNullOrWhiteSpace(key))
        {
            throw new ImportException("Invalid object.");
        }

        var duplicate = (DuplicateDetectionSettings == null) ? null : DuplicateDetectionSettings.GetOriginalOfDuplicate(obj.Type!.Id!.Value, properties);
        if (duplicate == null)
        {
            // Create.
            CreateObject(obj, created, key, vault, properties);
            return;
        }
        
        // Update existing duplicate or skip import.
        UpdateDuplicate(obj, vault, duplicate, properties, created, key);
    }
    
    /// <summary>
    /// Writes each file of the object that has content to its own temporary folder and collects
    /// them as source files for creation. Files without content are skipped, null is returned when
    /// none are written, and any error is wrapped in ImportException.
    /// </summary>
    private SourceObjectFiles? ConvertFiles(DTObject? obj)
    {
        if(obj?.Files?.Any() != true) {
            return null;
        }

        try {
            IEnumerable<(string, string?, byte[]?)>? filesForImport = GetFilesForImport(obj);
            if (filesForImport == null) {
                return null;
            }
            
            SourceObjectFile? srcFile = null;
            SourceObjectFilesClass? files = new SourceObjectFilesClass();
            foreach (var (title, extension, content) in filesForImport) {
                if (content == null) {
                    continue;
                }

                using UniqueTmpFileDownloadLocation uniqueTmpFileDownloadLocation = new UniqueTmpFileDownloadLocation();
                // The folder must outlive this using block, because the file is read during
                // CreateObject and deleted there.
                uniqueTmpFileDownloadLocation.CleanDirectoryOnDisposal = false;
                // For example, title "report" and extension "pdf" give "report.pdf" inside the
                // temporary folder; a title that resolves outside it throws.
                string sourceFilePath = GetPathInDirectory(uniqueTmpFileDownloadLocation.Directory?.FullName ?? ".", $"{title}.{extension}");
                File.WriteAllBytes(sourceFilePath, content);
                srcFile = new SourceObjectFile
                {
                    SourceFilePath = sourceFilePath,
                    Extension = extension,
                    Title = title
                };
                // Index -1 adds the file at the end of the collection.
                files.Add(-1, srcFile);
            }

            return files.Count > 0 ? files : null;
        } catch (Exception e) {
            throw new ImportException("Error adding files to object.", e);
        }
    }
    
    /// <summary>
    /// Resolves fileName under directory and throws unless the result stays inside it, compared
    /// case-insensitively. Example: directory C:\tmp\a with "..\b.txt" resolves to C:\tmp\b.txt,
    /// which lacks the prefix C:\tmp\a\ and throws. The trailing separator on the prefix keeps a
    /// sibling path such as C:\tmp\ab from matching.
    /// </summary>
    private static string GetPathInDirectory(string directory, string fileName)
    {
        var basePath = Path.GetFullPath(directory);
        var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
        if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
            throw new ImportException($"Invalid file name {fileName}.");
        }

        return fullPath;
    }

    /// <summary>
    /// Builds property values in a fixed order: class, title, workflow if the class has one, then
    /// the object's own properties, file-attribute properties and static properties. Lookup targets
    /// are imported during this step, before the object itself exists.
    /// </summary>
    private MFPropertyValuesBuilder? ConvertProperties(DTObject obj, DTObject? root, Vault? vault, ref Dictionary<string, int> created, string? identifier)
    {
        if (obj == null) {
            throw new ImportException("Object is null.");
        }
        
        if (obj.Class == null) {
            throw new ImportException("Specified object " + obj.ObjVerString() + " is not a real object.");
        }

        var properties = new MFPropertyValuesBuilder(vault)
            .SetClass(obj.Class.Id.HasValue ? (MFIdentifier)obj.Class.Id.Value : null)
            .SetTitle(obj.Title, obj.Class.Id.HasValue ? (MFIdentifier)obj.Class.Id.Value : null);

        if (obj.Class.Workflow != null) {
            // Only the workflow is set; the state argument is null.
            properties.SetWorkflowState(obj.Class.Workflow.Id.HasValue ? (MFIdentifier)obj.Class.Workflow.Id.Value : null, null);
        }
        
        SetObjProperties(obj, root, vault, ref created!, identifier!, properties!, Settings.PropertyErrorHandlingBehavior);
        SetFileAttributeProperties(vault, identifier!, properties!, Settings.PropertyErrorHandlingBehavior);
        SetStaticProperties(vault, properties!, Settings.PropertyErrorHandlingBehavior);
        
        return properties;
    }
    
    /// <summary>
    /// Adds each property of obj to the builder; lookup properties may recursively import other
    /// objects and record them in created.
    /// </summary>
    private void SetObjProperties(DTObject obj, DTObject? root, Vault? vault, ref Dictionary<string, int> created, string identifier, MFPropertyValuesBuilder properties, ErrorHandlingBehaviour propErrorHandlingBehaviour)
    {
        if (obj?.Properties == null || !obj.Properties!.Any()) {
            return;
        }
        
        foreach (var prop in obj.Properties) {
            try {
                AddPropertyToPropertyBuilder(prop.Value, properties, vault, root, ref created, identifier);
            } catch (Exception e) {
                // With Stop, one bad property aborts the whole object. Otherwise that
                // property is skipped and logged, and the rest are still set.
                if (propErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop) {
                    throw new ImportException($"Error setting property {prop.Key}.", e);
                }

                logger.Warn(e, "Error setting property {Property}. Skipping setting this property because property error handling behaviour is set to Continue.", prop.Key);
            }
        }
    }

    /// <summary>
    /// Adds one value per configured file-attribute setter, computed from the identifier and its
    /// source files.
    /// </summary>
    private void SetFileAttributeProperties(Vault? vault, string identifier, MFPropertyValuesBuilder properties, ErrorHandlingBehaviour propErrorHandlingBehaviour)
    {
        var fileProperties = FileAttributeProperties ?? new List<ImportedObjectFileAttributeProperty>(); 
        foreach (var fileAttrProp in fileProperties) {
            try {
                // File-derived values are computed from the first file or folder found for the
                // identifier. A null value adds nothing; an error reaches the handling below.
                var propVal = fileAttrProp?.CreatePropertyValue(vault, Connection, Settings?.GetObjectFilesAndFolders(Connection, identifier, Folder)?.FirstOrDefault(), identifier);
                if (propVal == null) {
                    continue;
                }

                if (properties?.Values == null) {
                    continue;
                }
                
                properties.Values.Add(-1, propVal);
            } catch (Exception e) {
                if (propErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop) {
                    throw new ImportException($"Error setting file attribute property {fileAttrProp?.ObjectProperty}.", e);
                }

                logger.Warn(e, "Error setting file attribute property {Property}. Skipping setting this file attribute property because property error handling behaviour is set to Continue.", fileAttrProp?.ObjectProperty);
            }
        }
    }

    /// <summary>
    /// Adds each configured static value and skips null entries. Errors follow the same
    /// Stop-or-continue rule as the object's own properties.
    /// </summary>
    private void SetStaticProperties(Vault? vault, MFPropertyValuesBuilder properties, ErrorHandlingBehaviour propErrorHandlingBehaviour)
    {
        var staticProps = StaticProperties ?? new List<StaticPropertySetter>(); 
        foreach (var staticProp in staticProps) {
            if (staticProp == null) {
                continue;
            }

            try {
                var propVal = staticProp.CreatePropertyValue(vault);
                logger.Trace("Set property {Property} to {PropertyValue}", staticProp.Property, propVal?.TypedValue?.DisplayValue);
                
                if (properties?.Values == null) {
                    continue;
                }
                
                properties.Values.Add(-1, propVal);

            } catch (Exception e) {
                if (propErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop) {
                    throw new ImportException($"Error setting property {staticProp?.Property}.", e);
                }

                logger.Warn(e, "Error setting file attribute property {Property}. Skipping setting this file attribute property because property error handling behaviour is set to Continue.", staticProp?.Property);
            }
        }
    }

    /// <summary>
    /// Skips null inputs and reserved property IDs. For Lookup and Lookups types the helper may
    /// first import referenced objects and rewrite their IDs; it returns true to drop the property
    /// and false to go on with normal conversion. A converted value with a negative property
    /// definition throws, and the caller handles that per the error behavior.
    /// </summary>
    private void AddPropertyToPropertyBuilder(DTProperty property, MFPropertyValuesBuilder builder, Vault? vault, DTObject? root, ref Dictionary<string, int> created, string identifier)
    {
        if (property == null || builder == null) {
            return;
        }
        
        if (reservedPropertyDefs != null && reservedPropertyDefs.Contains(property.Id)) {
            return;
        }
        
        created ??= new Dictionary<string, int>();
        
        switch (property.DataType)
        {
            case DTDataType.Lookup:
                if (AddLookupPropertyToPropertyBuilder(property, vault, root, ref created!, identifier))
                {
                    return;
                }
                break;
            case DTDataType.Lookups:
                if (AddLookupsPropertyToPropertyBuilder(property, vault, root, ref created!, identifier))
                {
                    return;
                }
                break;
        }

        var prop = property.ToMFilesProperty(vault);
        if (prop == null)
        {
            return;
        }
        
        if (prop.PropertyDef < 0)
        {
            throw new ImportException("Invalid target property definition.");
        }

        builder.Add(prop);
    }

    /// <summary>
    /// Returns true, dropping the property, when the value is not a lookups property or has no
    /// entries. When the first entry is not a real object it returns false so the list converts
    /// unchanged; otherwise each entry gets its ID from created or is imported recursively, and
    /// false lets the rewritten list be converted.
    /// </summary>
    private bool AddLookupsPropertyToPropertyBuilder(DTProperty property, Vault? vault, DTObject? root, ref Dictionary<string, int> created, string identifier)
    {
        if (property is not DTLookupsProperty lookups)
        {
            return true;
        }

        if (lookups.LookupsValue == null || !lookups.LookupsValue.Any())
        {
            return true;
        }
                
        var firstLookup = lookups.LookupsValue.First();
        // Only the first entry decides here; a later entry that is not a real object makes the
        // recursive Import throw.
        if (firstLookup == null || !firstLookup.RealObject)
        {
            return false;
        }

        foreach (var lookup in lookups.LookupsValue)
        {
            if (lookup == null)
            {
                continue;
            }

            string key = lookup.ObjIdString() ?? string.Empty;
            if (created.ContainsKey(key))
            {
                lookup.SetID(created[key]);
            }
            else
            {
                int id = Import(lookup, root, vault, ref created, identifier);
                created ??= new Dictionary<string, int>();
                created[key] = id;
            }
        }

        return false;
    }

    /// <summary>
    /// Same contract as the lookups variant for a single value. True drops the property when it is
    /// not a lookup or has no value; false converts it, after importing the target or reusing its
    /// ID when the target is a real object.
    /// </summary>
    private bool AddLookupPropertyToPropertyBuilder(DTProperty property, Vault? vault, DTObject? root, ref Dictionary<string, int> created, string identifier)
    {
        if (property is not DTLookupProperty lookup)
        {
            return true;
        }
        
        var realObj = lookup.LookupValue;
        if (realObj == null)
        {
            return true;
        }
        
        if (!lookup.LookupValue.RealObject) {
            return false;
        }

        var key = lookup.LookupValue.ObjIdString() ?? string.Empty;
        if (created.ContainsKey(key)) {
            lookup.LookupValue.SetID(created[key]);
        }
        else
        {
            int id = Import(lookup.LookupValue, root, vault, ref created, identifier);
            created ??= new Dictionary<string, int>();
            created[key] = id;
        }

        return false;
    }

    /// <summary>
    /// Creates the object with its properties and, if enabled, its files, and stores the new vault
    /// ID in created under key.
    /// </summary>
    private void CreateObject(DTObject obj, Dictionary<string, int> created, string key, Vault? vault, MFPropertyValuesBuilder? properties)
    {
        if (obj == null || string.IsNullOrWhiteSpace(key)) {
            throw new ImportException("Object is null.");
        }
        
        if (vault?.ObjectOperations == null) {
            throw new ImportException("Invalid vault reference.");
        }

        if (obj.Type?.Id == null) {
            throw new ImportException("Object type not set.");
        }

        if (properties == null) {
            throw new ImportException("Object properties not set.");
        }
        
        var files = ImportObjectFiles ? ConvertFiles(obj) : null;
        // Only the document object type with exactly one file is created as a single-file
        // document. Any other count, or any other type, stays multi-file.
        var singleFileDocument = obj.Type?.Id == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument && files?.Count == 1;
        created ??= new Dictionary<string, int>();
        
        try {
            created[key] = vault.ObjectOperations.CreateNewObjectExQuick(obj.Type.Id!.Value, properties.Values, files, singleFileDocument, true, null);
        } finally {
            // The temporary copies are not needed once the object is created; a folder is
            // removed only when it is left empty.
            foreach (SourceObjectFile file in files ?? new SourceObjectFilesClass()) {
                File.Delete(file.SourceFilePath);
                var folder = Path.GetDirectoryName(file.SourceFilePath);
                if (!Directory.EnumerateFileSystemEntries(folder).Any()) {
                    Directory.Delete(folder);
                }
            }
        }
        logger.Trace("Created object {Obj}.", $"({obj.Type.Id}-{created[key]})");
    }

    /// <summary>
    /// Applies the configured duplicate behavior for the object's type. Skip maps the key to the
    /// existing object's ID without changes, Overwrite maps it and updates that object with the
    /// imported properties, and CreateNew creates a separate object. A type without settings or
    /// without a behavior throws.
    /// </summary>
    private void UpdateDuplicate(DTObject obj, Vault? vault, ObjVerEx duplicate, MFPropertyValuesBuilder? properties, Dictionary<string, int> created, string duplicateKey)
    {
        if (string.IsNullOrWhiteSpace(duplicateKey) || duplicate == null) {
            return;
        }

        if (obj?.Type == null || obj.Type?.Id == null) {
            throw new ImportException($"Object type not set.");
        }
        
        created ??= new Dictionary<string, int>();

        var duplicateSetting = (DuplicateDetectionSettings == null || DuplicateDetectionSettings!.Settings?.ContainsKey(obj.Type!.Id!.Value) != true) ? null : DuplicateDetectionSettings!.Settings[obj.Type!.Id!.Value];
        var mode = duplicateSetting?.Behavior;
        if (mode == null) {
            throw new ImportException($"Unrecognized duplicate object behavior {mode}");
        }
        
        switch (mode)
        {
            case DuplicateObjectBehavior.Skip:
                logger.Trace("Skipping import for object {ImportObj}, because it is a duplicate of object {DuplicateOriginalObject}.", obj.ObjVerString(), duplicate.ObjVer.TryGetObjVerString());
                created[duplicateKey] = duplicate.ID; 
                return;
            case DuplicateObjectBehavior.Overwrite:
                created[duplicateKey] = duplicate.ID;
                break;
            case DuplicateObjectBehavior.CreateNew:
                CreateObject(obj, created, duplicateKey, vault, properties);
                logger.Trace("Importing object {ImportObj}, although it is a duplicate of object {DuplicateOriginalObject}.", obj.ObjVerString(), duplicate.ObjVer.TryGetObjVerString());
                return;
            default:
                throw new ImportException($"Unrecognized duplicate object behavior {mode}");
        }
        
        // Update the duplicate.
        ObjectHelpers.UpdateObject(vault, obj.Type!.Id!.Value, created[duplicateKey], properties);
        logger.Trace("Updating object {DuplicateOriginalObject} from {ImportObj}.", duplicate.ObjVer.TryGetObjVerString(), obj.ObjVerString());
    }

    /// <summary>
    /// Returns the title, the extension without its leading dot, and the contents of each file that
    /// has an export path and a non-empty title; files failing either test are left out. Folder
    /// structure settings and a connection are required.
    /// </summary>
    private IEnumerable<(string, string?, byte[]?)>? GetFilesForImport(DTObject obj)
    {
        var filesForImport = new List<(string, string?, byte[]?)>();
        if(obj?.Files == null) {
            return filesForImport;
        }

        if (Settings?.FolderStructure == null) {
            throw new ImportException("Folder structure not set.");
        }

        if (Connection == null) {
            throw new ImportException("Connection not initialized.");
        }
        
        foreach (var objFile in obj.Files)
        {
            if (string.IsNullOrWhiteSpace(objFile?.ExportedFilePath)) {
                continue;
            }

            var extension = Connection?.GetExtension(objFile.Filename)?.TrimStart('.');
            var title = GetTitle(objFile);
            if (!string.IsNullOrWhiteSpace(title)) {
                filesForImport.Add((title, extension, objFile?.Contents));
            }
        }
        return filesForImport;
    }
    
    /// <summary>
    /// Takes the file name without extension; with a flat folder structure it also removes
    /// everything up to and including the first prefix separator. Example: "123_report.pdf" with
    /// separator "_" gives "report", while a missing or unmatched separator keeps the name whole.
    /// </summary>
    private string? GetTitle(DTObjectFile? objFile)
    {
        if (Connection == null)
        {
            return null;
        }
        
        var title = Connection?.GetFileNameWithoutExtension(objFile?.Filename);
        if (Settings?.FolderStructure == DataTransferFolderStructure.Flat)
        {
            var prefixIndex = string.IsNullOrWhiteSpace(Settings!.PrefixFileNameSeparator)
                ? -1
                : title?.IndexOf(Settings.PrefixFileNameSeparator, StringComparison.Ordinal) ?? -1;

            if (prefixIndex < 0)
            {
                return title;
            }

            title = title?.Substring(prefixIndex + Settings.PrefixFileNameSeparator.Length);
        }
        
        return title;
    }
}
