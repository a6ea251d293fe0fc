/*
 * Static helpers for an object-creation module working against an M-Files vault. They find
 * template objects by a search filter, by one picked object, or by following a reference property
 * from the source. They write property values back onto source or host objects, and copy template
 * files either as source-file collections or as in-memory payloads, renaming files that carry the
 * template's name. They decide which files of an existing duplicate are updated, added or deleted,
 * list cron occurrences between a start and end date, and clone property values. Every write
 * method reloads the latest version, brackets its saves between StartRequireCheckedOut and
 * EndRequireCheckedOut, and wraps any failure in PropertySetException.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using MFilesAPI.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateAction;
using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator
{
    public static class Helpers
    {
        #region Template logic
        #region Search for templates
        /// <summary>
        /// A null source or filter yields an empty list rather than an error, but a filter with no
        /// conditions throws, so an unrestricted search of the whole vault is never run;
        /// searchTimeout is passed straight to Find.
        /// </summary>
        public static List<ObjVerEx> SearchForTemplates(ObjVerEx source, Filter searchForObject, int searchTimeout = 60)
        {
            if (searchForObject == null || source == null)
                return new List<ObjVerEx>();

            if (searchForObject.SearchConditions == null || !searchForObject.SearchConditions.Any())
                throw new ObjectOperationsRuleException("Rule not configured properly. Template search conditions are not set.");

            return searchForObject.Find(source.Vault, searchTimeout);
        }
        #endregion Search for templates

        #region Choose static template
        /// <summary>
        /// Resolves the configured object to its latest version in the source's vault and wraps it
        /// in a one-element list, so callers can treat static and searched templates the same way.
        /// The true argument lets a checked-out latest version be returned; a picker missing its
        /// type or ID throws as a configuration error.
        /// </summary>
        public static List<ObjVerEx> GetStaticTemplates(ObjVerEx source, ObjectPicker templateObject)
        {
            if (templateObject == null || source == null)
                return new List<ObjVerEx>();

            if (templateObject.Type == null || templateObject.Type.IsEmpty || !templateObject.ID.HasValue)
                throw new ObjectOperationsRuleException("Rule not configured properly. Template object is not selected.");

            var templateObjVer = source.Vault?.ObjectOperations?.GetLatestObjVerEx(new ObjIDClass { ID = templateObject.ID.Value, Type = (int)templateObject.Type }, true);

            return new List<ObjVerEx> { new ObjVerEx(source.Vault, templateObjVer) };
        }
        #endregion Choose static template

        #region Get templates from references
        /// <summary>
        /// Collects template candidates through templateProperty: Direct reads the objects the
        /// source points at, Indirect the objects that point back at the source. The optional
        /// filter then keeps only candidates that match it.
        /// </summary>
        public static List<ObjVerEx> GetTemplatesFromReference(ObjVerEx source, MFIdentifier templateProperty, CopyDirection direction = CopyDirection.Direct, SearchConditionsJA searchFilter = null)
        {
            if (templateProperty == null || templateProperty.IsEmpty)
                throw new ObjectOperationsRuleException("Rule not configured properly. Template property is not selected.");

            //1 Objekti se trebaju prvo dohvatiti - preko filtera i property-a - lista objekata
            var templateObjects = new List<ObjVerEx>();
            // A direction other than the two handled values leaves the list empty.
            switch (direction)
            {
                case CopyDirection.Direct:
                    templateObjects = source?.GetDirectReferences(templateProperty);
                    break;
                case CopyDirection.Indirect:
                    templateObjects = source?.GetIndirectReferences(templateProperty);
                    break;
            }

            // An empty filter counts as no filter, so the unfiltered reference list is returned.
            if (searchFilter != null && searchFilter.Any())
                return templateObjects.Where(t => searchFilter.IsMatch(t)).ToList();
            else
                return templateObjects;
        }
        #endregion Get templates from references
        #endregion Template logic

        #region Source properties logic
        /// <summary>
        /// Writes a fixed set of property values onto the current version of the source object. A
        /// null source or an empty list is a silent no-op. Every other failure, including a missing
        /// vault, is rethrown as PropertySetException carrying the source's version string.
        /// </summary>
        public static void SetStaticPropertiesOnSource(ObjVerEx source, List<PropertyValue> sourceProperties, int currentUserID = -1)
        {
            try
            {
                if (source == null || sourceProperties == null || !sourceProperties.Any())
                    return;

                var vault = source.Vault;

                if (vault == null)
                    throw new PropertySetException("Vault reference was null.");

                // Reloading the latest version makes the saves land on the object's current state,
                // not on the possibly older version that was passed in.
                var latestSourceObject = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVerEx(source.ObjID, true));
                // The flag returned here must be handed unchanged to EndRequireCheckedOut below so
                // the checkout started here is closed the same way.
                var checkOutRequired = latestSourceObject.StartRequireCheckedOut();

                foreach (var sourceProperty in sourceProperties)
                    latestSourceObject.SaveProperty(sourceProperty);

                // -1 means no user override; any ID of zero or above is applied, but only when the
                // start call returned false.
                if (currentUserID >= 0 && !checkOutRequired)
                    latestSourceObject.TrySetModifiedBy(currentUserID);

                latestSourceObject.EndRequireCheckedOut(checkOutRequired);
            }
            catch (Exception ex)
            {
                throw new PropertySetException(null, $"Error setting properties on source object {source.TryGetObjVerString()}.", ex);
            }
        }

        /// <summary>
        /// For each configured reference, merges the given objects into the matching lookup
        /// property of the host according to that reference's multi-select behaviour, then saves
        /// all merged values plus any extra properties within one checkout.
        /// </summary>
        public static void UpdateReferencePropertyOnObject(ObjVerEx host, Dictionary<Config.Reference, List<ObjVerEx>> references, List<PropertyValue> sourceProperties = null, int currentUserID = -1)
        {
            try
            {
                if (host == null || references == null || !references.Any())
                    return;

                var vault = host.Vault;

                //Update refs to host
                if (vault == null)
                    throw new PropertySetException("Vault reference was null.");

                var latestHost = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVerEx(host.ObjID, true));

                var newPropertyValues = new List<PropertyValue>();
                foreach (var reference in references)
                {
                    var prop = reference.Key?.Property;
                    var newValues = reference.Value;

                    // References without a property or with no objects to add are skipped and
                    // leave that property untouched.
                    if (prop == null || !newValues.Any())
                        continue;

                    var propertyToBeUpdated = latestHost.GetProperty(prop);
                    // Merged values are computed before the checkout starts, so the object is
                    // checked out only for the saves themselves.
                    var updateProp = UpdateReferenceProperty(vault, prop, propertyToBeUpdated, newValues, reference.Key.MultiSelectLookupBehaviour);
                    newPropertyValues.Add(updateProp);
                }

                var checkOutRequired = latestHost.StartRequireCheckedOut();

                foreach (var prop in newPropertyValues)
                    latestHost.SaveProperty(prop);

                // Extra properties are written after the merged reference values, in list order.
                foreach (var prop in sourceProperties ?? new List<PropertyValue>())
                    latestHost.SaveProperty(prop);

                if (currentUserID >= 0 && !checkOutRequired)
                    latestHost.TrySetModifiedBy(currentUserID);

                latestHost.EndRequireCheckedOut(checkOutRequired);
            }
            catch (Exception ex)
            {
                throw new PropertySetException(null, $"Error updating reference property on object {host.TryGetObjVerString()}.", ex);
            }
        }

        /// <summary>
        /// Takes the given objects out of one lookup property on the host by running the shared
        /// merge with the Remove behaviour. It follows the same reload, checkout and save order as
        /// the update method, and the wrapped exception names the property.
        /// </summary>
        public static void RemoveReferencePropertyValuesOnObject(ObjVerEx host, MFIdentifier reference, IEnumerable<ObjVerEx> valuesToRemove, List<PropertyValue> sourceProperties = null, int currentUserID = -1)
        {
            try
            {
                if (host == null || reference == null)
                    return;

                var vault = host.Vault;

                if (vault == null)
                    throw new PropertySetException("Vault reference was null.");

                //Update refs to host
                var latestHost = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVerEx(host.ObjID, true));

                var propertyToBeUpdated = latestHost.GetProperty(reference);
                var updateProp = UpdateReferenceProperty(vault, reference, propertyToBeUpdated, valuesToRemove, MultiSelectLookupAndTextBehaviour.Remove);

                var checkOutRequired = latestHost.StartRequireCheckedOut();
                
                latestHost.SaveProperty(updateProp);
                
                foreach (var prop in sourceProperties ?? new List<PropertyValue>())
                    latestHost.SaveProperty(prop);

                if (currentUserID >= 0 && !checkOutRequired)
                    latestHost.TrySetModifiedBy(currentUserID);

                latestHost.EndRequireCheckedOut(checkOutRequired);
            }
            catch (Exception ex)
            {
                throw new PropertySetException(reference, $"Error updating property {reference} on object {host.TryGetObjVerString()}.", ex);
            }
        }

        /// <summary>
        /// Reduces both sides to plain item IDs before merging: null new objects are dropped, and a
        /// missing old value becomes an empty list. For example, old lookups 5 and 7 with new
        /// objects 7 and 9 pass [5, 7] and [7, 9] to the behaviour, which builds the resulting
        /// PropertyValue. Object types are not compared, only IDs.
        /// </summary>
        public static PropertyValue UpdateReferenceProperty(Vault vault, MFIdentifier prop, PropertyValue oldValue, IEnumerable<ObjVerEx> newValues, MultiSelectLookupAndTextBehaviour multiSelectLookupBehaviour)
        {
            if (vault == null)
                throw new PropertySetException("Vault reference was null.");

            var newValuesId = newValues?.Where(o => o != null)?.Select(o => o.ID) ?? new List<int>();

            var oldValueList = oldValue?.TypedValue?.GetValueAsLookups()?.Cast<Lookup>().Where(l => l != null).Select(l => l.Item).ToList() ?? new List<int>();

            var updatedProp = multiSelectLookupBehaviour.ApplyMultiSelectLookupBehaviour(prop, vault, oldValueList, newValuesId);

            return updatedProp;
        }

        /// <summary>
        /// Strips configured properties from a collection by ID. Null, empty or unresolved
        /// identifiers are skipped, and properties not present are ignored, so a repeated entry
        /// does no harm.
        /// </summary>
        public static void RemovePropertiesForRemoval(List<MFIdentifier> propertiesForRemoval, PropertyValues collection)
        {
            if (propertiesForRemoval == null || !propertiesForRemoval.Any())
                return;

            foreach (var pfr in propertiesForRemoval)
            {
                if (pfr == null || pfr.IsEmpty || !pfr.IsIDAvailable)
                    continue;

                if (collection.Exists(pfr.ID))
                    collection.RemoveProperty(pfr.ID);
            }
        }
        #endregion Source properties logic

        #region Template files logic
        /// <summary>
        /// Returns the template's files as source files for a new object. When renaming is on, each
        /// file whose title equals the template's name, made file-name safe, takes the new name
        /// from the supplied properties. For example, template "Offer A" with a file "Offer A" and
        /// a new name "Offer B" yields a file "Offer B", while other files keep their titles.
        /// </summary>
        public static SourceObjectFiles GetFilesFromTemplate(ObjVerEx source, ObjVerEx template, IEnumerable<PropertyValue> properties, bool renameFiles)
        {
            if (source == null || template == null)
                return new SourceObjectFiles();

            ObjectFiles files = source.Vault?.ObjectFileOperations?.GetFiles(template.ObjVer);

            if (files == null)
                return new SourceObjectFiles();

            var sourceFiles = MFFileHelper.ObjectFilesToSourceFiles(source.Vault, files);

            if (!renameFiles)
                return sourceFiles;

            // The class's name property definition says which property holds the name; without the
            // class, files are returned unrenamed.
            ObjectClass objectClass = source.Vault?.ClassOperations?.GetObjectClass(template.Class);

            if (objectClass == null)
                return sourceFiles;

            var oldTitle = template.GetPropertyText(objectClass.NamePropertyDef)?.ToValidFileName();

            // The first supplied value for that definition wins; a missing or blank value turns
            // renaming off.
            var newTitle = properties?.FirstOrDefault(p => p?.PropertyDef == objectClass.NamePropertyDef)?.GetValueAsUnlocalizedText()?.ToValidFileName();

            if (string.IsNullOrWhiteSpace(newTitle))
                return sourceFiles;

            foreach (SourceObjectFile file in sourceFiles ?? new SourceObjectFilesClass())
                if (file?.Title == oldTitle)
                    file.Title = newTitle;

            return sourceFiles;
        }

        /// <summary>
        /// Copies every template file into memory. Each file is downloaded to a temporary folder,
        /// read into a MemoryStream and wrapped with its escaped title and extension. The folder is
        /// deleted when the using block ends, so content has to be copied into memory inside it.
        /// The streams are not disposed here; they travel inside the returned items.
        /// </summary>
        public static IEnumerable<ObjectFileToAdd> GetFilesToAddFromTemplate(ObjVerEx source, ObjVerEx template, IEnumerable<PropertyValue> properties, bool renameFiles)
        {
            var filesToAdd = new List<ObjectFileToAdd>();

            if (source == null || template == null)
                return filesToAdd;

            var files = source.Vault?.ObjectFileOperations?.GetFiles(template.ObjVer)?.Cast<ObjectFile>();
            
            if (files == null)
                return filesToAdd;

            using (var tmpDir = new UniqueTmpFileDownloadLocation())
            {
                tmpDir.CleanDirectoryOnDisposal = true;
                foreach (var file in files)
                {
                    // The temporary path is built from the escaped title plus extension, so
                    // characters not allowed in file names do not break the download.
                    var tmpFile = new FileInfo(Path.Combine(tmpDir.Directory.FullName, $"{file.Title.EscapeMFilesFileName()}.{file.Extension}"));
                    file.Download(source.Vault, tmpFile);

                    var ms = new MemoryStream();
                    using (var fileStream = tmpFile.OpenRead())
                    {
                        fileStream.CopyTo(ms);
                        // Rewinding after the copy lets later readers start from the first byte
                        // instead of the end of the stream.
                        ms.Position = 0;
                    }
                    filesToAdd.Add(new ObjectFileToAdd(ms, file.Title.EscapeMFilesFileName(), file.Extension));
                }
            }
            if (!renameFiles)
                return filesToAdd;

            ObjectClass objectClass = source.Vault?.ClassOperations?.GetObjectClass(template.Class);

            if (objectClass == null)
                return filesToAdd;

            // Renaming follows the same rule as GetFilesFromTemplate, but here titles are changed
            // through UpdateTitle on the in-memory items.
            var oldTitle = template.GetPropertyText(objectClass.NamePropertyDef)?.ToValidFileName();

            var newTitle = properties?.FirstOrDefault(p => p?.PropertyDef == objectClass.NamePropertyDef)?.GetValueAsUnlocalizedText()?.ToValidFileName();

            if (string.IsNullOrWhiteSpace(newTitle))
                return filesToAdd;

            foreach (var file in filesToAdd ?? new List<ObjectFileToAdd>())
                if (file?.Title == oldTitle)
                    file.UpdateTitle(newTitle);

            return filesToAdd;
        }

        /// <summary>
        /// Copies one given file into memory the same way as GetFilesToAddFromTemplate, without
        /// renaming. The result holds at most one item and is empty when any input is null.
        /// </summary>
        public static IEnumerable<ObjectFileToAdd> AddIteratorFileFromTemplate(ObjVerEx source, ObjVerEx template, ObjectFile fileToAdd)
        {
            var filesToAdd = new List<ObjectFileToAdd>();

            if (source == null || template == null)
                return filesToAdd;
            
            if (fileToAdd == null)
                return filesToAdd;
            
            using (var tmpDir = new UniqueTmpFileDownloadLocation())
            {
                tmpDir.CleanDirectoryOnDisposal = true;
                // The file is downloaded into the temporary folder, which is cleaned on disposal,
                // and read back before the block ends.
                var tmpFile = new FileInfo(Path.Combine(tmpDir.Directory.FullName, $"{fileToAdd.Title.EscapeMFilesFileName()}" + "." +  $"{fileToAdd.Extension}"));
                fileToAdd.Download(source.Vault, tmpFile);

                var ms = new MemoryStream();
                using (var fileStream = tmpFile.OpenRead())
                {
                    fileStream.CopyTo(ms);
                    ms.Position = 0;
                }
                filesToAdd.Add(new ObjectFileToAdd(ms, fileToAdd.Title.EscapeMFilesFileName(), fileToAdd.Extension));
            }

            return filesToAdd;
        }
        #endregion Template files logic

        #region File update logic
        /// <summary>
        /// Describes how an existing duplicate should be refreshed from a prepared template. Null
        /// inputs give an object with every field null. If the template has no file list, the
        /// result carries only the duplicate's ID, plus the properties when overwriteBehaviour is
        /// Clear. Otherwise it lists files to update in place, files to add and duplicate files to
        /// delete.
        /// </summary>
        public static ObjectForUpdate PrepareObjectForUpdate(ObjVerEx duplicate, ObjectForCreation template, IEnumerable<PropertyValue> properties, bool overwriteDifferentFormat, bool alwaysOverwriteSfd, bool sfd, TransferType overwriteBehaviour)
        {
            var objectFilesForUpdate = new List<ObjectFileForUpdate>();

            if (duplicate == null || template == null)
                return new ObjectForUpdate(null, null, null, null, null, null, null, null);

            if (template.FilesToAdd == null)
            {
                if (overwriteBehaviour == TransferType.Clear)
                    return new ObjectForUpdate(duplicate.TryGetObjIDString(), properties, null, null, null, null, null, null);
                else
                    return new ObjectForUpdate(duplicate.TryGetObjIDString(), null, null, null, null, null, null, null);
            }

            var filesForAdd = new List<ObjectFileToAdd>();
            var filesForDeletion = new List<ObjectFile>();

            if (!overwriteDifferentFormat)
            {
                var filesFromDuplicate = duplicate.Vault.ObjectFileOperations.GetFiles(duplicate.ObjVer).Cast<ObjectFile>().ToList();
                // Single-file swap: when both sides hold exactly one file, the template file is
                // added and the duplicate's file is deleted, whatever their titles or extensions.
                if (alwaysOverwriteSfd && filesFromDuplicate.Count == 1 && template.FilesToAdd.Count() == 1)
                {
                    filesForAdd.Add(template.FilesToAdd.First());
                    filesForDeletion.Add(filesFromDuplicate[0]);
                }
                else
                {
                    // Without format overwriting, no matching against the duplicate is done; each
                    // template file becomes an in-place update entry.
                    foreach (var file in template.FilesToAdd)
                    {
                        var objectFileForUpdate = new ObjectFileForUpdate(file.Title, file.Extension, file.File);
                        objectFilesForUpdate.Add(objectFileForUpdate);
                    }
                }

                return new ObjectForUpdate(duplicate.TryGetObjIDString(), properties, null, objectFilesForUpdate, filesForAdd, null, sfd, filesForDeletion);
            }

            var filesFromDuplicate_ = duplicate.Vault.ObjectFileOperations.GetFiles(duplicate.ObjVer).Cast<ObjectFile>().ToList();
            ProcessFilesForUpdate(template.FilesToAdd, filesFromDuplicate_, objectFilesForUpdate, filesForAdd, filesForDeletion, alwaysOverwriteSfd);
            return new ObjectForUpdate(duplicate.TryGetObjIDString(), properties, null, objectFilesForUpdate, filesForAdd, null, sfd, filesForDeletion);
        }

        /// <summary>
        /// Fills the three output lists by matching template files to the duplicate's files on
        /// exact title, using the first match, with the same single-file swap as above. Say the
        /// duplicate holds "Report.docx". Template "Report.DOCX" becomes an update because the
        /// extension comparison ignores case. "Report.pdf" is added and the docx is deleted.
        /// "Summary.pdf" has no match and is simply added. Duplicate files no template file matches
        /// appear in no list.
        /// </summary>
        private static void ProcessFilesForUpdate(IEnumerable<ObjectFileToAdd> files, List<ObjectFile> filesFromDuplicate, List<ObjectFileForUpdate> objectFilesForUpdate, List<ObjectFileToAdd> filesForAdd, List<ObjectFile> filesForDeletion, bool alwaysOverwriteSfd)
        {
            if (alwaysOverwriteSfd && filesFromDuplicate.Count == 1 && files.Count() == 1)
            {
                filesForAdd.Add(files.First());
                filesForDeletion.Add(filesFromDuplicate[0]);
            }
            else
            {
                foreach (var file in files)
                {
                    var objectFileForUpdate = new ObjectFileForUpdate(file.Title, file.Extension, file.File);
                    var matchFromDuplicate = filesFromDuplicate.Find(f => f.Title == file.Title);
                    if (matchFromDuplicate != null)
                    {
                        if (matchFromDuplicate.Extension.Equals(file.Extension, StringComparison.OrdinalIgnoreCase))
                            objectFilesForUpdate.Add(objectFileForUpdate);
                        else
                        {
                            filesForAdd.Add(file);
                            filesForDeletion.Add(matchFromDuplicate);
                        }
                    }
                    else
                        filesForAdd.Add(file);
                }
            }
        }
        #endregion File update logic

        #region Schedule logic
        public static List<DateTime> GetCronOccurrences(string cronExpression, DateTime startDate, DateTime endDate)
        {
            var cron = NCrontab.CrontabSchedule.Parse(cronExpression);
            var occurrences = new List<DateTime>();

            DateTime? currentOccurrence = cron.GetNextOccurrence(startDate);
            while (currentOccurrence.HasValue && currentOccurrence.Value <= endDate)
            {
                occurrences.Add(currentOccurrence.Value);
                currentOccurrence = cron.GetNextOccurrence(currentOccurrence.Value);
            }

            return occurrences;
        }

        /// <summary>
        /// The thread culture is switched to the user's first so TryParse reads the property text
        /// in the user's date format. A missing static date, no dynamic property, or text that
        /// cannot be parsed all fall back to the current local time.
        /// </summary>
        public static DateTime GetStartDate(ObjVerEx obj, IntervalSettings settings)
        {
            Culture.SetThreadCultureToUserCulture();

            if (settings.IntervalPropertiesFrom == IntervalPropertiesFrom.Static)
                return settings.StaticStartDate ?? DateTime.Now;

            if (settings.DynamicStartDate == null)
                return DateTime.Now;

            if (!DateTime.TryParse(obj?.GetPropertyText(settings.DynamicStartDate) ?? "", DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.None, out var startDate))
                return DateTime.Now;
            
            return startDate;
        }

        /// <summary>
        /// Unlike the start date, the end date has no fallback. A missing static value, no dynamic
        /// property or unparsable text all end in InvalidOperationException, since the occurrence
        /// loop needs an upper bound.
        /// </summary>
        public static DateTime GetEndDate(ObjVerEx obj, IntervalSettings settings)
        {
            Culture.SetThreadCultureToUserCulture();

            DateTime? endDate = null;

            if (settings.IntervalPropertiesFrom == IntervalPropertiesFrom.Static)
                endDate = settings.StaticEndDate;
            else
            {
                if (settings.DynamicEndDate == null)
                    endDate = null;
                else
                {
                    if (DateTime.TryParse(obj?.GetPropertyText(settings.DynamicEndDate) ?? "", DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.None, out var dynamicEndDate))
                        endDate = dynamicEndDate;
                }
            }

            if (!endDate.HasValue)
                throw new InvalidOperationException("End date must be defined.");

            return endDate.Value;
        }
        #endregion Schedule logic
        #region MF property collection logic
        /// <summary>
        /// Builds a new PropertyValue with the same definition and value, so the copy can be added
        /// to another collection. Lookup and multi-select lookup types go through their own
        /// setters; every other type copies the raw value with its data type. Null input returns
        /// null.
        /// </summary>
        public static PropertyValue ClonePropertyValue(PropertyValue source)
        {
            if (source == null)
                return null;

            PropertyValue pv = new PropertyValueClass
            {
                PropertyDef = source.PropertyDef
            };
            switch (source.TypedValue.DataType)
            {
                case MFDataType.MFDatatypeLookup:
                    pv.TypedValue.SetValueToLookup(source.TypedValue.GetValueAsLookup());
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    pv.TypedValue.SetValueToMultiSelectLookup(source.TypedValue.GetValueAsLookups());
                    break;
                default:
                    pv.TypedValue.SetValue(source.TypedValue.DataType, source.TypedValue.Value);
                    break;
            }

            return pv;
        }
        /// <summary>
        /// A null source gives an empty collection; adding at index -1 appends, so the clones keep
        /// the source order.
        /// </summary>
        public static PropertyValues ClonePropertyValues(PropertyValues source)
        {
            var result = new PropertyValuesClass();
            foreach (PropertyValue property in source ?? new PropertyValuesClass())
            {
                var newProperty = ClonePropertyValue(property);
                if (newProperty != null)
                    result.Add(-1, newProperty);
            }

            return result;
        }
        /// <summary>
        /// Copies each listed property from the template into the collection, replacing any value
        /// already there for the same definition. Properties the template lacks, or whose lookup
        /// throws, are skipped because the exception is swallowed.
        /// </summary>
        public static void AddIncludedTemplateProperties(List<MFIdentifier> includedProperties, ObjVerEx template, PropertyValues collection)
        {
            if (includedProperties == null || !includedProperties.Any())
                return;

            if (template?.Properties == null || collection == null)
                return;

            foreach (var prop in includedProperties)
            {
                if (prop == null || prop.IsEmpty || !prop.IsIDAvailable)
                    continue;

                PropertyValue foundProperty = null;

                try
                {
                    if (template.Properties.Exists(prop.ID))
                        foundProperty = template.Properties.GetProperty(prop.ID);
                }
                catch { }

                if (foundProperty != null)
                {
                    if (collection.Exists(foundProperty.PropertyDef))
                        collection.RemoveProperty(foundProperty.PropertyDef);
                    collection.Add(-1, ClonePropertyValue(foundProperty));
                }
            }
        }
        /// <summary>
        /// Replaces the name-or-title property with the file's title as text, so an object built
        /// per file is named after that file. The same collection is changed in place and returned.
        /// </summary>
        public static PropertyValues SetTitleFromFilename(PropertyValues propsCollection, ObjectFile file)
        {
            if (propsCollection.Exists((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle))
                propsCollection.RemoveProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle);
            //add name or title from filename
            var propVal = new PropertyValueClass
            {
                PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle
            };
            propVal.TypedValue.SetValue(MFDataType.MFDatatypeText, file.Title);

            propsCollection.Add(-1, propVal);
            return propsCollection;
        }
        #endregion MF property collection logic
    }
}
