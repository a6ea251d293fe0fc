/*
 * Converts M-Files vault objects into a tree of DTObject records with typed properties, owner and
 * parent chains, and optionally the raw bytes of their files. Lookups to real objects are expanded
 * into full ObjVerEx conversions. Value-list items get only identity, type, owner and parent. Each
 * property value is turned into a DTProperty subtype chosen by its data type. The visited cache
 * and parents set are passed into the lookup property types, so nested conversions in one call
 * tree share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public static class MFilesToDtoConverter
    {
        /// <summary>
        /// Records conversion failures that are skipped instead of rethrown: owner and parent
        /// lookups and single property values.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null when the lookup or vault is null, or when the value-list item cannot be
        /// found. Throws DataTransferException when the object type is unknown. Real object types
        /// take the ObjVerEx path; value-list items never get properties, class or files.
        /// </summary>
        public static DTObject ToDTObject(this Lookup obj, Vault vault, bool downloadFiles = false, 
            Dictionary<string, DTObject> visited = null, HashSet<string> parents = null)
        {
            if (obj == null || vault == null)
                return null;

            var objectTypeAdmin = vault.ObjectTypeOperations?.GetObjectTypeAdmin(obj.ObjectType);
            if (objectTypeAdmin?.ObjectType == null)
                throw new DataTransferException($"Unrecognized object type {obj.ObjectType}.");

            if (objectTypeAdmin.ObjectType.RealObjectType)
            {
                // Non-Value List objects
                return new ObjVerEx(vault, obj).ToDTObject(downloadFiles, visited, parents);
            }

            // Value List objects
            var item = vault.ValueListItemOperations?.GetValueListItemByID(obj.ObjectType, obj.Item);
            if (item == null)
                return null;

            // Owner and parent are each resolved with their own try/catch, so a failure there
            // leaves that link null rather than failing the whole lookup.
            var owner = GetOwner(vault, objectTypeAdmin.ObjectType, item);
            var parent = GetParent(vault, objectTypeAdmin, item);

            return new DTObject(vault.GetGUID(), obj.Item, obj.DisplayID, obj.DisplayValue, new DTObjectType(objectTypeAdmin), owner, parent);
        }

        /// <summary>
        /// Resolves type, class and the class's name property in that order, throwing
        /// DataTransferException on the first one that is missing. It then builds the result and
        /// expands properties at most once per object version within the shared visited/parents
        /// state.
        /// </summary>
        public static DTObject ToDTObject(this ObjVerEx obj, bool downloadFiles, 
            Dictionary<string, DTObject> visited, HashSet<string> parents)
        {
            if (obj == null)
                return null;

            var objType = obj.Vault?.ObjectTypeOperations?.GetObjectTypeAdmin(obj.Type);
            if (objType?.ObjectType == null)
                throw new DataTransferException($"Unrecognized object type {obj.Type}.");

            var objClass = obj.Vault?.ClassOperations?.GetObjectClassAdmin(obj.Class);
            if (objClass == null)
                throw new DataTransferException($"Unrecognized object class {obj.Class}.");

            var namePropertyDef = obj.Vault.PropertyDefOperations?.GetPropertyDefAdmin(objClass.NamePropertyDef);
            if (namePropertyDef?.PropertyDef == null)
                throw new DataTransferException($"Unrecognized class name property {objClass.NamePropertyDef}.");

            // A workflow ID of zero or less means the class has no default workflow, so no
            // workflow admin is fetched.
            var workflow = objClass.Workflow > 0 ? obj.Vault.WorkflowOperations?.GetWorkflowAdmin(objClass.Workflow) : null;
            // The same flag is passed on to property conversion, so nested lookup objects may
            // download their files too.
            var files = downloadFiles ? obj.DownloadFilesFromObject() : null;

            var result = new DTObject(obj.Vault?.GetGUID(), obj.ID, obj.Info?.DisplayID, obj.Title,
                new DTObjectType(objType), obj.Version, new DTObjectClass(objClass, namePropertyDef, workflow), null, files);

            // Without an ObjVer string the object cannot be tracked for cycles, so it is returned
            // without properties and is not cached.
            var id = obj.TryGetObjVerString();
            if (string.IsNullOrWhiteSpace(id))
                return result;

            visited = visited ?? new Dictionary<string, DTObject>();
            // A repeat visit returns a new DTObject that shares the cached entry's property
            // dictionary instead of converting the properties again. For example, two lookups to
            // version 12-3 both expose the same Properties instance.
            if (visited.ContainsKey(id))
            {
                result.Properties = visited[id]?.Properties;
                return result;
            }

            parents = parents ?? new HashSet<string>();
            // An id already in parents but not yet in visited is still being expanded further up,
            // as in A to B to A. The inner A keeps null properties, which stops the recursion. Ids
            // are never removed from parents.
            if (!parents.Contains(id))
            {
                parents.Add(id);

                result.Properties = obj.GetDTProperties(downloadFiles, visited, parents)?.ToDictionary();
            }

            // A result with properties replaces any entry that recursive calls beneath may have
            // already added for this id without properties.
            if (!visited.ContainsKey(id) || result.Properties != null)
                visited[id] = result;

            return result;
        }

        /// <summary>
        /// Walks up the value-list hierarchy within the same value list, recursing once per level
        /// through each item's ParentID. Any vault error is logged and turns the whole chain from
        /// this item upward into null.
        /// </summary>
        private static DTObject GetParent(Vault vault, ObjTypeAdmin valueListAdmin, ValueListItem item)
        {
            if (vault == null || valueListAdmin == null || valueListAdmin.ObjectType == null || item == null)
                return null;

            ValueListItem parent;
            DTObjectType parentType;
            DTObject parentOfParent, result;

            try
            {
                if (!item.HasParent)
                    return null;

                parent = vault.ValueListItemOperations?.GetValueListItemByID(valueListAdmin.ObjectType.ID, item.ParentID);
                if (parent == null)
                    return null;

                // All levels share the same DTObjectType values, since a parent always belongs to
                // the item's own value list.
                parentType = new DTObjectType(valueListAdmin.ObjectType.ID, valueListAdmin.ObjectType.NameSingular,
                    valueListAdmin.SemanticAliases?.Value, valueListAdmin.ObjectType.GUID);

                parentOfParent = null;
                if (parent.HasParent)
                    parentOfParent = GetParent(vault, valueListAdmin, parent);

                // The grandparent chain goes in the last constructor slot; version, class,
                // properties, files and owner stay null.
                result = new DTObject(vault.GetGUID(), parent.ID, parent.DisplayID, parent.Name, parentType, null, null, null, null, null, parentOfParent);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error getting object {Obj} parent.", $"({valueListAdmin.ObjectType.ID}-{item.ID})");
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Climbs the owner chain, where each owner lives in the owner type of the current list.
        /// Recursion passes the owner's type, so a three-level chain visits three different value
        /// lists. Errors are logged and yield null.
        /// </summary>
        private static DTObject GetOwner(Vault vault, ObjType valueList, ValueListItem item)
        {
            if (vault == null || valueList == null || item == null)
                return null;

            ObjTypeAdmin ownerType;
            ValueListItem ownerItem;
            DTObjectType ownerItemType;
            DTObject ownerOfOwner, result;

            try
            {
                if (!valueList.HasOwnerType || !item.HasOwner)
                    return null;

                ownerType = vault.ObjectTypeOperations?.GetObjectTypeAdmin(valueList.OwnerType);
                // This is null only when the admin or its ObjectType is missing, because ?. lifts
                // the ID to a nullable.
                if (ownerType?.ObjectType?.ID == null)
                    return null;

                ownerItem = vault.ValueListItemOperations?.GetValueListItemByID(valueList.OwnerType, item.OwnerID);
                if (ownerItem == null)
                    return null;

                ownerItemType = new DTObjectType(ownerType.ObjectType.ID, ownerType.ObjectType.NameSingular,
                    ownerType.SemanticAliases?.Value, ownerType.ObjectType.GUID);

                ownerOfOwner = null;
                if (ownerItem.HasOwner)
                    ownerOfOwner = GetOwner(vault, ownerType.ObjectType, ownerItem);

                // The owner's own owner goes in the second-to-last slot; the parent slot stays
                // null.
                result = new DTObject(vault.GetGUID(), ownerItem.ID, ownerItem.DisplayID, ownerItem.Name, ownerItemType, null, null, null, null, ownerOfOwner, null);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error getting object {Obj} owner.", $"({valueList.ID}-{item.ID})");
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Converts every property value independently. A value that throws, for example because
        /// its definition or data type is unknown, is logged and left out, so the list may be
        /// partial but the object still converts.
        /// </summary>
        private static List<DTProperty> GetDTProperties(this ObjVerEx obj, bool exportFiles,
            Dictionary<string, DTObject> visited, HashSet<string> parents)
        {
            if (obj == null)
                return null;

            var result = new List<DTProperty>();
            // A missing property collection yields an empty list, which ToDictionary then turns
            // into null.
            foreach (var propertyValue in obj.Properties?.Cast<PropertyValue>() ?? new List<PropertyValue>())
            {
                if (propertyValue == null)
                    continue;
                try
                {
                    var dtProperty = propertyValue.ToDTProperty(obj.Vault, exportFiles, visited, parents);
                    if (dtProperty != null)
                        result.Add(dtProperty);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Error exporting value of property {Property} from object {Obj}, version {ObjVer}.", 
                        propertyValue.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                }
            }
            return result;
        }

        /// <summary>
        /// Keys each property by its alias when the alias is non-blank and unique in the list,
        /// otherwise by its GUID when non-blank, otherwise by its numeric ID. For example, two
        /// properties aliased "Name" with IDs 5 and 7, GUID "g5" on the first and none on the
        /// second, are keyed "g5" and "7". Returns null for a null or empty input.
        /// </summary>
        private static Dictionary<string, DTProperty> ToDictionary(this IEnumerable<DTProperty> properties)
        {
            var list = properties?.ToList();
            if (list == null || !list.Any())
                return null;

            var aliasCount = new Dictionary<string, int>();
            foreach (var p in list)
            {
                if (p?.Alias != null)
                {
                    if (!aliasCount.ContainsKey(p.Alias))
                        aliasCount[p.Alias] = 0;
                    aliasCount[p.Alias]++;
                }
            }

            var result = new Dictionary<string, DTProperty>();
            foreach (var p in list)
            {
                if (p == null) continue;
                var key = p.Id.ToString();
                if (!string.IsNullOrWhiteSpace(p.Alias) 
                    && !(aliasCount.ContainsKey(p.Alias) && aliasCount[p.Alias] > 1))
                    key = p.Alias;
                else if (!string.IsNullOrWhiteSpace(p.Guid)) 
                    key = p.Guid;
                // A later property with the same key overwrites an earlier one.
                result[key] = p;
            }
            return result;
        }

        /// <summary>
        /// Throws on an unknown property definition; GetDTProperties catches this and drops the
        /// value.
        /// </summary>
        private static DTProperty ToDTProperty(this PropertyValue propertyValue, Vault vault, bool exportFiles, 
            Dictionary<string, DTObject> visited, HashSet<string> parents)
        {
            if (propertyValue == null)
                throw new ArgumentNullException(nameof(propertyValue));

            var propertyAdmin = vault?.PropertyDefOperations?.GetPropertyDefAdmin(propertyValue.PropertyDef);
            if (propertyAdmin?.PropertyDef == null)
                throw new DataTransferException($"Unrecognized property {propertyValue.PropertyDef}.");

            return propertyAdmin.ToDtProperty(propertyValue, vault, exportFiles, visited, parents);
        }

        private static DTProperty ToDtProperty(this PropertyDefAdmin propertyDefAdmin, PropertyValue propertyValue,
            Vault vault, bool exportFiles, Dictionary<string, DTObject> visited, HashSet<string> parents)
        {
            // Only lookup and multi-select lookup properties receive the vault and traversal
            // state, since only they refer to further objects. Every other listed type is built
            // from the definition and value alone.
            var dataType = propertyDefAdmin?.PropertyDef?.DataType;
            if (dataType.HasValue)
            {
                switch (dataType.Value)
                {
                    case MFDataType.MFDatatypeText:
                        return new DTTextProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeMultiLineText:
                        return new DTMultilineTextProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeBoolean:
                        return new DTBooleanProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeInteger:
                        return new DTIntegerProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeFloating:
                        return new DTDoubleProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeDate:
                        return new DTDateProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeTime:
                        return new DTTimeProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeTimestamp:
                        return new DTTimestampProperty(propertyDefAdmin, propertyValue);
                    case MFDataType.MFDatatypeLookup:
                        return new DTLookupProperty(propertyDefAdmin, propertyValue, vault, exportFiles, visited, parents);
                    case MFDataType.MFDatatypeMultiSelectLookup:
                        return new DTLookupsProperty(propertyDefAdmin, propertyValue, vault, exportFiles, visited, parents);
                }
            }

            // Any data type not listed above ends here. The message reports the value's typed data
            // type, not the definition's.
            throw new DataTransferException($"Data type {propertyValue?.TypedValue?.DataType} is not supported.");
        }

        /// <summary>
        /// Returns null rather than an empty list when no file matches the wildcard. Otherwise each
        /// file's full content is loaded into memory.
        /// </summary>
        public static IEnumerable<DTObjectFile> DownloadFilesFromObject(this ObjVerEx obj, string filenameWildcard = "*")
        {
            var files = obj?.GetFilesFromObject(filenameWildcard)?.ToList();
            if (files == null || !files.Any() || obj == null)
                return null;

            var result = new List<DTObjectFile>();
            foreach (var f in files)
            {
                if (f == null)
                    continue;

                // Each file gets its own temporary folder, which is deleted when the using block
                // disposes it.
                var folder = new UniqueTmpFileDownloadLocation {CleanDirectoryOnDisposal = true};
                using (folder)
                using (var file = folder.DownloadFile(f, obj.Vault))
                {
                    // A download that produced no target file is skipped silently.
                    if (file?.TargetFile == null)
                        continue;

                    // The bytes must be read inside the using blocks, because disposal removes the
                    // downloaded file.
                    result.Add(new DTObjectFile(f.GetNameForFileSystem(), System.IO.File.ReadAllBytes(file.TargetFile.FullName)));
                }
            }
            return result;
        }
    }
}
