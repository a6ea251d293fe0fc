/*
 * Imports objects into an M-Files vault from exported folders. For each identifier it reads a
 * metadata file through Connection, lets a subclass parse it into a DTObject, optionally remaps
 * it, and creates or updates the vault object. Property conversion recurses into lookup values
 * that are real objects, importing each referenced object first so its new ID can be written into
 * the referencing property. A dictionary from source object ID strings to new vault IDs is shared
 * by all identifiers of one call, so an object reached twice is updated or reused rather than
 * created again. New objects pass through optional duplicate detection, and their files are staged
 * as temporary files that are deleted after creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer.Precompiled;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Constants;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.Extensions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportResults;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportSettings;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.Logging;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.PropertyHandlers;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Diagnostic;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;
using PropertySetter = Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.StaticPropertySetter;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import.Visitors;
using Fenleno.VAF.Helpers.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Importers
{
    /// <summary>
    /// Base for importers that differ only in how metadata text becomes a DTObject (LoadObject).
    /// Settings and Connection come from the base type and must be set before Import is called; a
    /// null Connection makes every identifier fail with ImportException.
    /// </summary>
    public abstract class ObjectImporter : ObjectTransferBase<ObjectImportSettings>, IImporter
    {
        /// <summary>
        /// Only folder and the import settings go to the base constructor. Each optional setting
        /// defaults to null, and a null value turns its step off: no duplicate lookup, no mapping,
        /// and no file attribute or static properties.
        /// </summary>
        protected ObjectImporter(bool importObjectFiles, string folder, ObjectImportSettings fileTransportSettings = null, DuplicateDetectionSettings duplicateDetectionSettings = null, MappingSettings mappingSettings = null, IEnumerable<ImportedObjectFileAttributeProperty> fileAttributeProperties = null, IEnumerable<PropertySetter> staticProperties = null) : base(folder, fileTransportSettings)
        {
            ImportObjectFiles = importObjectFiles;
            DuplicateDetectionSettings = duplicateDetectionSettings;
            MappingSettings = mappingSettings;
            FileAttributeProperties = fileAttributeProperties;
            StaticProperties = staticProperties;
        }

        /// <summary>
        /// Checked in CreateObject: when false, no files are staged and objects are created without
        /// files.
        /// </summary>
        public bool ImportObjectFiles { get; set; }

        /// <summary>
        /// When null, GetOriginalOfDuplicate is never called and every object not already in the
        /// created map is created new.
        /// </summary>
        public DuplicateDetectionSettings DuplicateDetectionSettings { get; set; }

        /// <summary>
        /// When null, the parsed object is imported as loaded, without passing through
        /// ObjectMapper.
        /// </summary>
        public MappingSettings MappingSettings { get; set; }

        /// <summary>
        /// Null is treated as an empty list by SetFileAttributeProperties.
        /// </summary>
        public IEnumerable<ImportedObjectFileAttributeProperty> FileAttributeProperties { get; set; }

        /// <summary>
        /// Null is treated as an empty list by SetStaticProperties.
        /// </summary>
        public IEnumerable<PropertySetter> StaticProperties { get;set; }

        /// <summary>
        /// Imports each identifier on its own: an exception is logged and the loop goes on, so one
        /// bad identifier does not stop the rest. The bool is true when at least one identifier
        /// produced an object. The string holds only the last post-import warning, or is empty.
        /// </summary>
        public (string, bool) Import(Vault vault, IEnumerable<string> identifiers)
        {
            var warning = string.Empty;
            var identifierList = identifiers?.ToList();
            // A null or empty list returns (empty, false) without touching the vault.
            if (identifierList == null || !identifierList.Any())
            {
                return (warning, false);
            }
            // Shared by every identifier in this call and keyed by source object ID string, so a
            // lookup target referenced from several imported objects is created once and then
            // reused.
            var created = new Dictionary<string, int>();
            var success = false;
            ObjVerEx imported = null;
            foreach (var identifier in identifierList)
            {
                // Reset on each pass so the catch block does not see the previous identifier's
                // result.
                imported = null;
                try
                {
                    imported = Import(vault, identifier, ref created);
                    success = success || imported != null;
                }
                catch (Exception e)
                {
                    if (imported != null)
                    {
                        warning = $"Object imported successfully, but encountered an error during post-import path operation: {e}";
                        Log.Warn(e, "Object {ImportObj} imported successfully, but encountered an error during post-import path operation.",
                            identifier);
                    }
                    else
                    {
                        Log.Warn(e, "Error importing object {ImportObj} to M-Files.",
                            identifier);
                    }
                }
            }
            return (warning, success);
        }

        /// <summary>
        /// Wraps the single identifier in a list, so the result rules are the same as for the list
        /// overload.
        /// </summary>
        public (string, bool) Import(Vault vault, string identifier)
        {
            return Import(vault, new List<string> { identifier });
        }

        /// <summary>
        /// Resolves the folder and metadata file name for the identifier, reads the metadata
        /// through Connection and turns it into a DTObject. Each missing piece throws
        /// ImportException, which the list overload logs as a failed identifier.
        /// </summary>
        private ObjVerEx Import(Vault vault, string identifier, ref Dictionary<string, int> created)
        {
            var folder = GetFolder(identifier);
            if (string.IsNullOrWhiteSpace(folder))
            {
                throw new ImportException("Folder not set.");
            }
            var metadataFileName = GetMetadataFileName(identifier);
            if (string.IsNullOrWhiteSpace(metadataFileName))
            {
                throw new ImportException("Metadata file name not set.");
            }
            if (Connection == null)
            {
                throw new ImportException("Connection not initialized.");
            }
            var metadataFilePath = Connection.CombinePaths(folder, metadataFileName);
            if (!Connection.FileExists(metadataFilePath))
            {
                throw new ImportException($"Metadata file {metadataFilePath} not found.");
            }
            var metadataFileInfo = Connection.ReadAllText(metadataFilePath);
            // Only a null result counts as empty here; an empty but non-null string still goes to
            // LoadObject.
            if (metadataFileInfo == null)
            {
                throw new ImportException($"Metadata file {metadataFilePath} is empty.");
            }
            var obj = LoadObject(metadataFileInfo);
            // Mapping runs before import, so property conversion and duplicate detection work on
            // the mapped object.
            if (MappingSettings != null)
            {
                var mapper = new ObjectMapper(MappingSettings, vault);
                obj = mapper.MapRealObject(obj);
            }
            var imported = Import(obj, vault, ref created, identifier);

            // Source files and folders are deleted only after an object exists in the vault, and
            // only when DeleteAfterImport is set. A failed import leaves the source in place.
            if (imported != null && Settings?.DeleteAfterImport == true)
            {
                var files = GetObjectFilesAndFolders(identifier)?.ToList();
                if (files != null)
                {
                    Delete(files.ToArray());
                }
            }
            return imported;
        }

        /// <summary>
        /// Subclasses parse the metadata text. Returning null makes this identifier yield no object
        /// and no exception, so it does not count toward success.
        /// </summary>
        protected abstract DTObject LoadObject(string metadata);

        /// <summary>
        /// Checks type and class, then runs the recursive import with the object as its own root.
        /// The resulting ID is wrapped in an ObjVerEx built with version 1 and then refreshed from
        /// the vault.
        /// </summary>
        private ObjVerEx Import(DTObject obj, Vault vault, ref Dictionary<string, int> created, string identifier)
        {
            if (obj == null)
            {
                return null;
            }
            if (obj.Type == null)
            {
                throw new ImportException("Object type not set.");
            }
            if (obj.Class == null)
            {
                throw new ImportException("Object class not set.");
            }
            // Runs before the recursive import, which reads each object's key with ObjIdString and
            // writes the new vault ID back with SetID.
            obj.UnsetIDs();
            var id = Import(obj, obj, vault, ref created, identifier);
            var imported = new ObjVerEx(vault, obj.Type?.Id ?? -1, id, 1);
            imported.Refresh();
            return imported;
        }

        /// <summary>
        /// Recursive step shared by the root object and every real lookup value. Properties are
        /// converted first, which imports referenced objects depth-first. Then the object is
        /// updated if its key is already in created; otherwise it is created or matched to a
        /// duplicate. Every branch that returns normally leaves created[key] set, and that ID is
        /// read back and stored on the DTO.
        /// </summary>
        private int Import(DTObject obj, DTObject root, Vault vault, ref Dictionary<string, int> created, string identifier)
        {
            if (obj?.Type == null)
            {
                throw new ImportException("Object type not set.");
            }
            if (!obj.RealObject)
            {
                throw new ImportException($"Specified object {obj.ObjVerString()} is not a real object.");
            }
            var key = obj.ObjIdString();
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ImportException("Invalid object.");
            }
            var properties = ConvertProperties(obj, root, vault, ref created, identifier);

            // Because created is passed by ref, a replacement dictionary made here also reaches
            // the caller.
            created = created ?? new Dictionary<string, int>();
            if (created.ContainsKey(key))
            {
                // The object was already imported in this call, for example as a lookup reached
                // earlier, so its properties are written again instead of creating a second
                // object.
                ObjectHelpers.UpdateObject(vault, obj.Type?.Id ?? -1, created[key], properties);
            }
            else
            {
                CreateOrUpdateObject(obj, vault, created, properties, key);
            }
            var imported = created[key];
            obj.SetID(imported);
            return imported;
        }

        /// <summary>
        /// Creates the object when no original is found; otherwise the configured duplicate
        /// behaviour decides.
        /// </summary>
        private void CreateOrUpdateObject(DTObject obj, Vault vault, Dictionary<string, int> created, MFPropertyValuesBuilder properties, string key)
        {
            if (obj?.Type?.Id == null || string.IsNullOrWhiteSpace(key))
            {
                throw new ImportException("Invalid object.");
            }
            var duplicate = DuplicateDetectionSettings?.GetOriginalOfDuplicate((int)obj.Type.Id, properties);
            if (duplicate == null)
            {
                CreateObject(obj, created, key, vault, properties);
            }
            else
            {
                UpdateDuplicate(obj, vault, duplicate, properties, created, key);
            }
        }

        /// <summary>
        /// Stages the DTO's files on disk for CreateNewObjectExQuick. Each file with contents is
        /// written to a fresh temporary folder as title.ext and, when FileEncryption is configured,
        /// encrypted in place by an encryptor chosen from the extension; files without contents are
        /// skipped. Returns an empty collection when the object lists no files, and null when files
        /// were listed but none were written. Any failure is wrapped in ImportException.
        /// </summary>
        private SourceObjectFiles ConvertFiles(DTObject obj)
        {
            if (obj?.Files == null || obj.Files.Any() != true)
            {
                return new SourceObjectFilesClass();
            }
            try
            {
                var files = GetFilesForImport(obj);
                if (files == null)
                {
                    return new SourceObjectFilesClass();
                }
                var ret = new SourceObjectFilesClass();
                foreach (var file in files)
                {
                    var title = file.Item1;
                    var ext = file.Item2;
                    var byteContents = file.Item3;
                    if (byteContents != null)
                    {
                        using (var tempFolder = new UniqueTmpFileDownloadLocation())
                        {
                            // Keeps the written file after the using block disposes the location.
                            // DeleteTempFiles removes the file and its empty folder once the
                            // object is created.
                            tempFolder.CleanDirectoryOnDisposal = false;
                            // With no directory the file goes under '.', which is why
                            // DeleteTempFiles will not remove a '.' directory.
                            var fileName = Path.Combine(tempFolder.Directory?.FullName ?? ".", title + "." + ext);
                            File.WriteAllBytes(fileName, byteContents);
                            if (Settings.FileEncryption != null)
                            {
                                // When GetEncryptor returns null, the file is imported
                                // unencrypted.
                                var encryptor = FileEncryptorFactory.GetEncryptor(ext);
                                encryptor?.EncryptFile(fileName, Settings.FileEncryption);
                            }
                            var source = new SourceObjectFileClass
                            {
                                SourceFilePath = fileName,
                                Extension = ext,
                                Title = title,
                            };
                            // Index -1 appends the file to the collection.
                            ret.Add(-1, source);
                        }
                    }
                }
                if (ret.Count == 0)
                {
                    ret = null;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new ImportException("Error adding files to object.", e);
            }
        }

        /// <summary>
        /// Builds the property list in a fixed order: class, title (passed the class ID), the
        /// class's workflow when it has one, then the DTO's own properties, file attribute
        /// properties and static properties. One error-handling setting governs the last three
        /// groups.
        /// </summary>
        private MFPropertyValuesBuilder ConvertProperties(DTObject obj, DTObject root, Vault vault, ref Dictionary<string, int> created,
            string identifier)
        {
            if (obj == null)
            {
                throw new ImportException("Object is null.");
            }
            if (obj.Class == null)
            {
                throw new ImportException($"Specified object {obj.ObjVerString()} is not a real object.");
            }
            // build properties
            var properties = new MFPropertyValuesBuilder(vault);
            properties.SetClass(obj.Class.Id.HasValue ? (MFIdentifier)obj.Class.Id.Value : null);
            properties.SetTitle(obj.Title, obj.Class.Id.HasValue ? (MFIdentifier)obj.Class.Id.Value : null);
            if (obj.Class.Workflow != null)
            {
                properties.SetWorkflowState(obj.Class.Workflow.Id.HasValue ? (MFIdentifier)obj.Class.Workflow.Id.Value : null, null);
            }

            var propErrorHandlingBehaviour = Settings.PropertyErrorHandlingBehavior;
            SetObjProperties(obj, root, vault, ref created, identifier, properties, propErrorHandlingBehaviour);
            SetFileAttributeProperties(vault, identifier, properties, propErrorHandlingBehaviour);
            SetStaticProperties(vault, properties, propErrorHandlingBehaviour);

            return properties;
        }

        /// <summary>
        /// Adds each DTO property in turn. With Error behaviour, the first failure aborts this
        /// object with an ImportException naming the property key; otherwise the failure is logged
        /// and that property is left out.
        /// </summary>
        private void SetObjProperties(DTObject obj, DTObject root, Vault vault, ref Dictionary<string, int> created, string identifier,
            MFPropertyValuesBuilder properties, ErrorHandlingBehaviour propErrorHandlingBehaviour)
        {
            if (obj?.Properties != null && obj.Properties.Any())
            {
                foreach (var dto in obj.Properties)
                {
                    try
                    {
                        AddPropertyToPropertyBuilder(dto.Value, properties, vault, root, ref created, identifier);
                    }
                    catch (Exception e)
                    {
                        if (propErrorHandlingBehaviour == ErrorHandlingBehaviour.Error)
                        {
                            throw new ImportException($"Error setting property {dto.Key}.", e);
                        }
                        Log.Warn(e,
                            "Error setting property {Property}. Skipping setting this property because property error handling behaviour is set to Continue.",
                            dto.Key);
                    }
                }
            }
        }

        /// <summary>
        /// For each non-null configured file attribute property, builds a value from the first
        /// entry of the identifier's object files and folders and appends it. A false return from
        /// TryCreatePropertyValue, or a null value, adds nothing.
        /// </summary>
        private void SetFileAttributeProperties(Vault vault, string identifier, MFPropertyValuesBuilder properties,
            ErrorHandlingBehaviour propErrorHandlingBehaviour)
        {
            foreach (var fileAttrProperty in FileAttributeProperties ?? new List<ImportedObjectFileAttributeProperty>())
            {
                if (fileAttrProperty != null)
                {
                    try
                    {

                        // try to create propertyvalue
                        PropertyValue propValue = null;
                        if (fileAttrProperty?.TryCreatePropertyValue(vault, Connection, Settings?.GetObjectFilesAndFolders(Connection,
                                identifier, Folder)?.FirstOrDefault(), identifier, out propValue) == true
                            && propValue != null)
                        {
                            properties?.Values?.Add(-1, propValue);
                        }
                    }
                    catch (Exception e)
                    {
                        if (propErrorHandlingBehaviour == ErrorHandlingBehaviour.Error)
                        {
                            throw new ImportException($"Error setting file attribute property {fileAttrProperty?.ObjectProperty}.", e);
                        }
                        Log.Warn(e,
                            "Error setting file attribute property {Property}. Skipping setting this file attribute property because property error handling behaviour is set to Continue.",
                            fileAttrProperty?.ObjectProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a value from each non-null static setter, independent of the imported data.
        /// Failures are handled by the same Error-or-continue rule as the other property groups.
        /// </summary>
        private void SetStaticProperties(Vault vault, MFPropertyValuesBuilder properties,
            ErrorHandlingBehaviour propErrorHandlingBehaviour)
        {
            foreach (var staticProperty in StaticProperties ?? new List<PropertySetter>())
            {
                if (staticProperty != null)
                {
                    try
                    {
                        var propValue = staticProperty.CreatePropertyValue(vault);
                        Log.Trace("Set property {Property} to {PropertyValue}",
                            staticProperty.Property,
                            propValue?.TypedValue?.DisplayValue);
                        properties?.Values?.Add(-1, propValue);
                    }
                    catch (Exception e)
                    {
                        if (propErrorHandlingBehaviour == ErrorHandlingBehaviour.Error)
                        {
                            throw new ImportException($"Error setting property {staticProperty?.Property}.", e);
                        }
                        Log.Warn(e,
                            "Error setting file attribute property {Property}. Skipping setting this file attribute property because property error handling behaviour is set to Continue.",
                            staticProperty?.Property);
                    }
                }
            }
        }

        /// <summary>
        /// Skips null input and any property whose Id is in IgnorePropDefs. Lookup values that
        /// point at real objects are imported first, so ToMFilesProperty sees vault IDs. An empty
        /// lookup returns early and adds nothing, and a converted value with a negative property
        /// definition throws.
        /// </summary>
        private void AddPropertyToPropertyBuilder(DTProperty property, MFPropertyValuesBuilder builder, Vault vault, DTObject root,
            ref Dictionary<string, int> created, string identifier)
        {
            if (property == null || builder == null)
            {
                return;
            }
            if (IgnorePropDefs?.Contains(property.Id) == true)
            {
                return;
            }
            // Ensures the lookup helpers below can index created.
            created = created ?? new Dictionary<string, int>();

            switch (property.DataType)
            {
                case DTDataType.Lookup:
                    // True means the lookup is empty and nothing is added; false falls through to
                    // the normal conversion below.
                    if (AddLookupPropertyToPropertyBuilder(property, vault, root, ref created, identifier))
                    {
                        return;
                    }
                    break;
                case DTDataType.Lookups:
                    if (AddLookupsPropertyToPropertyBuilder(property, vault, root, ref created, identifier))
                    {
                        return;
                    }
                    break;
            }
            // Reached by non-lookup properties and by lookups whose real targets now carry vault
            // IDs. A null conversion result is skipped without error.
            var mfpropvalue = property.ToMFilesProperty(vault);
            if (mfpropvalue != null)
            {
                if (mfpropvalue.PropertyDef < 0)
                {
                    throw new ImportException("Invalid target property definition.");
                }
                builder.Add(mfpropvalue);
            }
        }

        /// <summary>
        /// Returns true, adding nothing, for a missing or empty list. When the first value is a
        /// real object, each non-null value either gets its vault ID from created or is imported
        /// recursively with the same root. Other lists fall through unchanged.
        /// </summary>
        private bool AddLookupsPropertyToPropertyBuilder(DTProperty property, Vault vault, DTObject root, ref Dictionary<string, int> created,
            string identifier)
        {
            var lookups = property as DTLookupsProperty;
            if (lookups?.LookupsValue == null || lookups.LookupsValue.Any() != true)
            {
                return true;
            }
            if (lookups.LookupsValue[0]?.RealObject == true)
            {
                foreach (var value in lookups.LookupsValue) //NOTE: this assumes all lookups are the same type!
                {
                    if (value != null)
                    {
                        // A null key becomes the empty string for the created lookup.
                        var key = value.ObjIdString() ?? string.Empty;
                        if (created.ContainsKey(key))
                        {
                            value.SetID(created[key]);
                        }
                        else
                        {
                            var id = Import(value, root, vault, ref created, identifier);
                            created = created ?? new Dictionary<string, int>();
                            created[key] = id;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Single-value counterpart of AddLookupsPropertyToPropertyBuilder, with the same return
        /// meaning: true only when there is no lookup value. A non-real lookup value falls through
        /// unchanged.
        /// </summary>
        private bool AddLookupPropertyToPropertyBuilder(DTProperty property, Vault vault, DTObject root, ref Dictionary<string, int> created,
            string identifier)
        {
            var lookup = property as DTLookupProperty;
            if (lookup?.LookupValue == null)
            {
                return true;
            }
            if (lookup.LookupValue.RealObject)
            {
                var key = lookup.LookupValue.ObjIdString() ?? string.Empty;
                if (created.ContainsKey(key))
                {
                    lookup.LookupValue.SetID(created[key]);
                }
                else
                {
                    var id = Import(lookup.LookupValue, root, vault, ref created, identifier);
                    created = created ?? new Dictionary<string, int>();
                    created[key] = id;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a new vault object, with staged files when ImportObjectFiles is set, checks it
        /// in, and records its ID under key. Temporary files are removed in the finally block
        /// whether or not creation succeeds, so a failed create leaves no staged files.
        /// </summary>
        private void CreateObject(DTObject obj, Dictionary<string, int> created, string key, Vault vault, MFPropertyValuesBuilder properties)
        {
            if (obj == null || string.IsNullOrWhiteSpace(key))
            {
                throw new ImportException("Object is null.");
            }
            if (vault?.ObjectOperations == null)
            {
                throw new ImportException("Invalid vault reference.");
            }
            if (obj.Type?.Id == null)
            {
                throw new ImportException("Object type not set.");
            }
            if (properties == null)
            {
                throw new ImportException("Object properties not set.");
            }
            // build files
            var files = ImportObjectFiles ? ConvertFiles(obj) : null;

            // Example: a document with one staged file gives single = true, so it is created as a
            // single-file document. Two files, zero files, null files or a non-document type give
            // false.
            var single = obj.Type.Id == (int) MFBuiltInObjectType.MFBuiltInObjectTypeDocument &&
                         files?.Count == 1;
            created = created ?? new Dictionary<string, int>();
            try
            {
                created[key] = vault.ObjectOperations.CreateNewObjectExQuick((int) obj.Type.Id, properties.Values, files, single, true, null);
            }
            finally
            {
                DeleteTempFiles(files);
            }
            Log.Trace("Created object {Obj}.", $"({obj.Type.Id}-{created[key]})");
        }

        /// <summary>
        /// Acts on a found original according to the behaviour set for the object's type. Skip maps
        /// the key to the original's ID without writing anything, Update maps it and overwrites the
        /// original's properties, and Import creates a new object anyway. A type with no entry, or
        /// an unknown behaviour, throws ImportException.
        /// </summary>
        private void UpdateDuplicate(DTObject obj, Vault vault, ObjVerEx duplicate, MFPropertyValuesBuilder properties, Dictionary<string, int> created,
            string duplicateKey)
        {
            if (duplicate == null || string.IsNullOrWhiteSpace(duplicateKey))
            {
                return;
            }
            if (obj?.Type?.Id == null)
            {
                throw new ImportException("Object type not set.");
            }
            created = created ?? new Dictionary<string, int>();
            var duplicateDetectionSetting = DuplicateDetectionSettings?.Settings?.ContainsKey((int) obj.Type.Id) == true ? DuplicateDetectionSettings.Settings[(int) obj.Type.Id] : null;
            switch (duplicateDetectionSetting?.Behavior)
            {
                case DuplicateBehavior.Skip:
                    Log.Trace("Skipping import for object {ImportObj}, because it is a duplicate of object {DuplicateOriginalObject}.",
                        obj.ObjVerString(),
                        duplicate.ObjVer.TryGetObjVerString());
                    created[duplicateKey] = duplicate.ID;
                    break;
                case DuplicateBehavior.Update:
                    created[duplicateKey] = duplicate.ID;
                    ObjectHelpers.UpdateObject(vault, obj.Type?.Id ?? -1, created[duplicateKey], properties);
                    Log.Trace("Updating object {DuplicateOriginalObject} from {ImportObj}.",
                        duplicate.ObjVer.TryGetObjVerString(),
                        obj.ObjVerString());
                    break;
                case DuplicateBehavior.Import:
                    CreateObject(obj, created, duplicateKey, vault, properties);
                    Log.Trace("Importing object {ImportObj}, although it is a duplicate of object {DuplicateOriginalObject}.",
                        obj.ObjVerString(),
                        duplicate.ObjVer.TryGetObjVerString());
                    break;
                default:
                    throw new ImportException($"Unrecognized duplicate object behavior {duplicateDetectionSetting?.Behavior}");
            }
        }



        /// <summary>
        /// Collects (title, extension, contents) for each file that has a non-blank exported path
        /// and a non-blank title; the extension comes from the file name with its leading dot
        /// removed. Null contents pass through here and are filtered in ConvertFiles.
        /// FolderStructure and Connection are required, but only once the object has a file list.
        /// </summary>
        private IEnumerable<ValueTuple<string, string, byte[]>> GetFilesForImport(DTObject obj)
        {
            var ret = new List<ValueTuple<string, string, byte[]>>();
            if (obj?.Files == null)
            {
                return ret;
            }
            if (Settings?.FolderStructure == null)
            {
                throw new ImportException("Folder structure not set.");
            }
            if (Connection == null)
            {
                throw new ImportException("Connection not initialized.");
            }
            foreach (var objFile in obj.Files)
            {
                if (!string.IsNullOrWhiteSpace(objFile?.ExportedFilePath))
                {
                    var ext = Connection?.GetExtension(objFile.Filename)?.TrimStart('.');
                    var title = GetTitle(objFile);
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        ret.Add((title, ext, objFile.Contents));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The title is the file name without extension. In a flat folder structure, everything up
        /// to and including the first separator is removed. Example: with separator '_',
        /// 'A_Report_v2.pdf' gives 'A_Report_v2'; the separator is found at index 1, and the title
        /// becomes 'Report_v2'. A blank separator, or a name without it, leaves the title
        /// unchanged.
        /// </summary>
        private string GetTitle(DTObjectFile objFile)
        {
            var title = Connection?.GetFileNameWithoutExtension(objFile?.Filename);
            // if folder structure flat, and file contains prefix, remove prefix
            if (Settings?.FolderStructure == DataTransferFolderStructure.Flat)
            {
                var separatorIdx = string.IsNullOrWhiteSpace(Settings.PrefixFileNameSeparator) ? -1 : title?.IndexOf(Settings.PrefixFileNameSeparator, StringComparison.Ordinal) ?? -1;
                if (separatorIdx >= 0)
                {
                    title = title?.Substring(separatorIdx + Settings.PrefixFileNameSeparator.Length);
                }
            }
            return title;
        }

        /// <summary>
        /// Deletes each staged file, then its folder if the folder is now empty. Failures are
        /// logged per file, so cleanup never throws to CreateObject.
        /// </summary>
        private static void DeleteTempFiles(SourceObjectFiles files)
        {
            if (files == null)
            {
                return;
            }
            foreach (SourceObjectFile file in files)
            {
                try
                {
                    if (string.IsNullOrEmpty(file?.SourceFilePath) || !File.Exists(file.SourceFilePath))
                    {
                        continue;
                    }
                    File.Delete(file.SourceFilePath);
                    var dir = Path.GetDirectoryName(file.SourceFilePath);
                    // '.' is excluded because ConvertFiles falls back to it when the temporary
                    // location has no directory.
                    if (!string.IsNullOrEmpty(dir) && dir != "." && Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
                    {
                        Directory.Delete(dir);
                    }
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Could not delete temporary file {File}.", file?.SourceFilePath);
                }
            }
        }

        /// <summary>
        /// Static, so one logger is shared by all importer instances.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Property definition IDs that AddPropertyToPropertyBuilder never copies from imported
        /// data.
        /// </summary>
        private static readonly int[] IgnorePropDefs = {
            100,
            20,
            21,
            22,
            40,
            23,
            24,
            25,
            30,
            31,
            32,
            89,
            101
        };
    }
}
