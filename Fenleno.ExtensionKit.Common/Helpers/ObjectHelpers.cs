using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFilesAPI;
using MFilesAPI.Extensions;


namespace Fenleno.ExtensionKit.Common.Helpers
{
	/// <summary>
	/// Contains helpers related to object versions.
	/// </summary>
	public static class ObjectHelpers
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Replace the files on the specified object version, and update its properties.
		/// </summary>
		/// <param name="obj">The target object version on which to replace files.</param>
		/// <param name="updatedFiles">The new files to apply.</param>
		/// <param name="updatedProperties">The property values to update.</param>
		public static void ReplaceFilesAndUpdateProperties(this ObjVerEx obj, IEnumerable<SourceObjectFile> updatedFiles, IEnumerable<PropertyValue> updatedProperties)
		{
			SourceObjectFiles files = null;
			// The sequence is materialized once; null and empty both yield a null collection,
			// which means the files are left unchanged.
			var list = updatedFiles?.ToList();
			if (list != null && list.Any())
			{
				// Index -1 appends each file in sequence order.
				files = new SourceObjectFilesClass();
				foreach (var f in list)
					files.Add(-1, f);
			}

			// A null property sequence is passed on as null, so no SaveProperties call is made for
			// it.
			obj.ReplaceFilesAndUpdateProperties(
				files,
				updatedProperties != null ? MFilesHelpers.ToPropertyValues(updatedProperties) : null);
		}

		/// <summary>
		/// Replace the files on the specified object version, and update its properties.
		/// </summary>
		/// <param name="obj">The target object version on which to replace files.</param>
		/// <param name="updatedFiles">The new files to apply.</param>
		/// <param name="updatedProperties">The property values to update.</param>
		public static void ReplaceFilesAndUpdateProperties(this ObjVerEx obj, SourceObjectFiles updatedFiles, PropertyValues updatedProperties)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "Target not set.");

			// setModified is true only when this call did the checkout, so only then is the
			// checkout ended here or undone on error, and an object the caller already held
			// checked out is left as it was.
			var setModified = obj.StartRequireCheckedOut();
			try
			{
				// Check pre requisites and determine if the setting of the SFD property is necessary.
				bool updateSingleFile
					= obj.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument
					  && updatedFiles is
					  {
						  Count: 1
					  };
				if (updatedFiles != null)
				{
					// A null Info counts as multi-file, so the SFD property is added whenever the
					// new file set is exactly one file on a document.
					var isSingleFile = obj.Info is
					                   {
						                   SingleFile: true
					                   };
					if (isSingleFile)
					{
						// When SFD is on, we either need a single file only
						//  or we need to toggle the SFD property.
						if (!updateSingleFile)
							obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, false);
					}
					// If SFD is different to the current, we need to update the property too.
					// Note: We will get here duplicated with the previous branch if the SFD is on
					//  *and* we have multiple files. For that case we, will update the SFD property
					//  twice, one before the file contents and one after - the extra call to
					//  update the property is unnecessary.
					if (isSingleFile
					    != updateSingleFile)
					{
						// Make sure we have a properties object to update.
						updatedProperties ??= new PropertyValuesClass();
						// The SFD property is appended to the caller's collection, or to a fresh
						// one when none was given, so it is saved after the files by the
						// SaveProperties call below.
						updatedProperties.Add(-1, MFilesHelpers.CreateSfdProperty(updateSingleFile));
					}
					// Files are replaced only when a file collection was given; a null collection
					// leaves the current files untouched and only properties are saved.
					obj.ReplaceFiles(updatedFiles);
				}
				if (updatedProperties != null)
					obj.SaveProperties(updatedProperties);
				// Reached only if every save succeeded; any exception goes to the catch below
				// instead, so the checkout is either committed or undone.
				obj.EndRequireCheckedOut(setModified);
			}
			catch (Exception)
			{
				// In case of error make sure the object is not left checked-out.
				if (setModified)
					obj.ForceUndoCheckout();
				// Rethrown with the original stack trace after the checkout cleanup.
				throw;
			}
		}

		/// <summary>
		/// Creates a new object on the given vault.
		/// </summary>
		/// <param name="vault">The reference to the vault on which to create the object.</param>
		/// <param name="objectTypeId">The object type of the new object.</param>
		/// <param name="properties">The property values to be applied on the new object.</param>
		/// <param name="sourceFiles">(optional) Source Files of the new object.</param>
		/// <returns>The created object version.</returns>
		public static ObjVerEx CreateObject(this Vault vault, int objectTypeId, PropertyValues properties, SourceObjectFiles sourceFiles = null)
		{
			// The single-file flag is set only for a document with exactly one file; check-in and
			// the null access control list are passed straight to CreateNewObjectEx; the returned
			// version is wrapped without a refresh.
			var isSingleFile = objectTypeId == 0 && sourceFiles is { Count: 1 };
			var objVer = vault.ObjectOperations
				.CreateNewObjectEx(objectTypeId, properties, sourceFiles, isSingleFile, true, null)
				.ObjVer;

			return new ObjVerEx(vault, objVer);
		}

		/// <summary>
		/// Updates an object existing on the given vault.
		/// </summary>
		/// <param name="vault">The reference to the vault on which to create the object.</param>
		/// <param name="typeId">The ID of the object type of the object.</param>
		/// <param name="id">The ID of the object to update.</param>
		/// <param name="properties">The property values to be applied on the created object.</param>
		/// <param name="files">The object files to be applied on the created object.</param>
		/// <param name="fileUpdateBehavior">The behavior to be adopted when applying files on the existing object.</param>
		/// <returns>The update object version.</returns>
		public static ObjVerEx UpdateObject(this Vault vault, int typeId, int id, MFPropertyValuesBuilder properties, SourceObjectFilesClass files = null, FileUpdateBehavior fileUpdateBehavior = FileUpdateBehavior.AppendAndReplace)
		{
			// Only the vault and type are checked; an invalid id shows up as an error from Refresh
			// below.
			if (vault?.ObjectOperations == null)
				throw new Exception("Invalid vault reference.");
			if (typeId < 0)
				throw new Exception("Invalid object type.");
			var targetObj = new ObjVerEx(vault, typeId, id);
			// The latest properties and files are loaded first, so the change detection below
			// compares against the current server state.
			targetObj.Refresh();
			var willUpdateFiles = targetObj.TryUpdateObjectFiles(
				files,
				fileUpdateBehavior,
				out List<SourceObjectFile> inputFiles);
			Logger.Trace(
				willUpdateFiles
					? "Files will be updated on object {Obj}, version {ObjVer}."
					: "No files will be updated on object {Obj}, version {ObjVer}.",
				targetObj.TryGetObjIDString(), targetObj.TryGetObjVerString()
			);
			// Only properties whose value differs from the current one are written, so an update
			// with identical values creates no new version.
			var willModifyProperties = GetUpdatedProperties(targetObj, properties, out var modifiedProperties);
			// Materialized once so the log call and the save both use the same list and the
			// deferred change query runs only once.
			var modifiedPropertiesList = modifiedProperties?.ToList();
			Logger.Trace(
				willModifyProperties
					? "The following properties will be updated on object {Obj}, version {ObjVer}: {ModifiedProperties}."
					: "No properties will be updated on object {Obj}, version {ObjVer}.",
				targetObj.TryGetObjIDString(), targetObj.TryGetObjVerString(),
				modifiedPropertiesList?.Select(p => p.PropertyDef)
			);
			// When neither files nor properties differ, the object is not checked out and the
			// unchanged version is returned.
			if (willUpdateFiles
			    || willModifyProperties)
			{
				targetObj.ReplaceFilesAndUpdateProperties(
					inputFiles,
					modifiedPropertiesList);
				Logger.Trace("Updated object {Obj}, version {ObjVer}.",
				             targetObj.TryGetObjIDString(), targetObj.TryGetObjVerString());
			}
			return targetObj;
		}

		/// <summary>
		/// Returns the new values of the properties in the builder that differ from the current
		/// ones; current properties not named in the builder are never treated as removed.
		/// </summary>
		private static bool GetUpdatedProperties(ObjVerEx obj, MFPropertyValuesBuilder newProperties, out IEnumerable<PropertyValue> updatedProperties)
		{
			var props = newProperties?.Values?.Cast<PropertyValue>().ToList() ?? new List<PropertyValue>();
			// Current properties are filtered to the IDs in the builder so that properties the
			// builder leaves out do not come back as changes.
			var modifiedProps = new HashSet<int>(props.Select(p => p.PropertyDef));
			var currentProps = obj.Properties
				?.Cast<PropertyValue>().Where(p => modifiedProps.Contains(p.PropertyDef));
			// An empty builder skips the comparison; otherwise a null old sequence would make
			// every current property a removal.
			var allProperties = props.Any()
				? GetPropertyChanges(props, currentProps)?.ToList() ?? new List<PropertyValueChange>()
				: new List<PropertyValueChange>();
			// For a property absent from the object, NewValue is the builder's value, so it is
			// written as an addition.
			updatedProperties = allProperties.Select(p => p.NewValue);
			return updatedProperties.Any();
		}

		/// <summary>
		/// Gets the first file from the current object version that matches any of the filename wildcards.
		/// </summary>
		/// <param name="obj">The object version.</param>
		/// <param name="filenameWildcards">Filename wildcards.</param>
		/// <returns>The first file matching the filename wildcards, or the first file if no wildcards are given.</returns>
		public static ObjectFile GetFileFromObject(
			this ObjVerEx obj,
			params string[] filenameWildcards
		)
		{
			// Each null on the way, including a vault without file operations, yields null rather
			// than an exception.
			if (obj?.ObjVer == null) return null;
			if (obj?.Vault == null) return null;
			if (obj?.Vault?.ObjectFileOperations?.GetFiles(obj.ObjVer)
			    is not ObjectFiles files)
				return null;
			// Wildcards are tried in the order given, and with none given the first file is
			// returned.
			return files.Cast<ObjectFile>().FirstOrDefault(f => FilenameMatchesWildcard(obj, f, filenameWildcards));
		}

		/// <summary>
		/// Gets the files from the current object version that match the filename wildcard.
		/// </summary>
		/// <param name="obj">The object version.</param>
		/// <param name="filenameWildcard">Filename wildcard.</param>
		/// <returns>The files matching the filename wildcard.</returns>
		public static IEnumerable<ObjectFile> GetFilesFromObject(
			this ObjVerEx obj,
			string filenameWildcard = "*"
		)
		{
			if (obj?.ObjVer == null) return null;
			if (obj?.Vault == null) return null;
			if (obj?.Vault?.ObjectFileOperations?.GetFiles(obj.ObjVer)
			    is not ObjectFiles files)
				return null;
			// Evaluated lazily, so the match runs again on every enumeration; the default "*"
			// returns all files.
			return files.Cast<ObjectFile>().Where(f => FilenameMatchesWildcard(obj, f, new[] { filenameWildcard }));
		}

		/// <summary>
		/// Determines whether the specified property changed between the versions.
		/// </summary>
		/// <param name="newVersion">Newest version.</param>
		/// <param name="oldVersion">Oldest version.</param>
		/// <param name="prop">The property ID.</param>
		/// <returns>True if the property changed between both versions.</returns>
		public static bool HasPropertyChanged(this ObjVerEx newVersion, ObjVerEx oldVersion, int prop)
		{
			if (newVersion == null)
				return false;
			// A null list from GetChangedProperties means nothing can be compared and counts as no
			// change.
			var changedProperties = newVersion.GetChangedProperties(oldVersion)?.ToList();
			if (changedProperties == null)
				return false;
			return changedProperties.Contains(prop);
		}

		/// <summary>
		/// Determines whether any of the specified properties changed between the versions.
		/// </summary>
		/// <param name="newVersion">Newest version.</param>
		/// <param name="oldVersion">Oldest version.</param>
		/// <param name="props">The property IDs.</param>
		/// <returns>True if any of the properties changed between both versions.</returns>
		public static bool HasAnyPropertyChanged(this ObjVerEx newVersion, ObjVerEx oldVersion, IEnumerable<int> props)
		{
			if (newVersion == null || props == null)
				return false;
			var changedProperties = newVersion.GetChangedProperties(oldVersion)?.ToList();
			if (changedProperties == null)
				return false;
			// True as soon as any ID in props is also in the changed list; an empty props never
			// matches.
			return props.Intersect(changedProperties).Any();
		}

		/// <summary>
		/// Gets a list of properties changed between the versions.
		/// </summary>
		/// <param name="newVersion">Newest version.</param>
		/// <param name="oldVersion">Oldest version.</param>
		/// <returns>Property IDs that changed between both versions.</returns>
		public static IEnumerable<int> GetChangedProperties(this ObjVerEx newVersion, ObjVerEx oldVersion)
		{
			// The pattern also turns a null result into null for callers, who treat it as no
			// change.
			if (GetPropertyChanges(newVersion, oldVersion)
			    is not IEnumerable<PropertyValueChange> propertyChanges)
				return null;
			return
				from
					change in propertyChanges
				where
					change != null
				select
					change.PropertyDef;
		}

		/// <summary>
		/// Gets a list of properties that differ between collections.
		/// </summary>
		/// <param name="newProperties">The new altered collection of properties.</param>
		/// <param name="oldProperties">The old collection to be compared against.</param>
		/// <returns>A list of differing properties.</returns>
		public static IEnumerable<PropertyValueChange> GetPropertyChanges(PropertyValues newProperties, PropertyValues oldProperties)
		{
			return GetPropertyChanges(
				newProperties?.Cast<PropertyValue>(),
				oldProperties?.Cast<PropertyValue>()
			);
		}
		
		/// <summary>
		/// Gets a list of properties that differ between collections.
		/// </summary>
		/// <param name="newProperties">The new altered collection of properties.</param>
		/// <param name="oldProperties">The old collection to be compared against.</param>
		/// <returns>A list of differing properties.</returns>
		private static IEnumerable<PropertyValueChange> GetPropertyChanges(
			IEnumerable<PropertyValue> newProperties,
			IEnumerable<PropertyValue> oldProperties)
		{
			// Each new property is matched to the old property with the same definition ID; a
			// missing old value makes the change an addition.
			List<PropertyValue> properties = newProperties?.ToList();
			List<PropertyValue> currentProperties = oldProperties?.ToList();
			List<PropertyValueChange> allProperties = new List<PropertyValueChange>();

			if (properties != null)
				properties.ForEach(p =>
				                   allProperties.Add(
					                   new PropertyValueChange(currentProperties?.FirstOrDefault(c => c.PropertyDef == p.PropertyDef),
					                                           p)));
			else if (currentProperties != null)
				currentProperties.ForEach(
					c => allProperties.Add(new PropertyValueChange(c, (PropertyValue)null)));

			foreach (var change in allProperties)
			{
				if (change == null)
					continue;
				// Entries flagged as modified are compared again by value below, because two typed
				// values can be equal while still flagged as modified.
				if (change.ChangeType == PropertyValueChangeType.MFPropertyValueNoChange)
					continue;
				if (change.ChangeType != PropertyValueChangeType.MFPropertyValueModified)
				{
					yield return change;
					continue;
				}

				var oldValue = change.OldValue?.TypedValue;
				var newValue = change.NewValue?.TypedValue;
				// CompareTypedValues returns true when the values differ, so equal values are
				// dropped here.
				if (!CompareTypedValues(oldValue, newValue))
					continue;
				yield return change;
			}
		}

		/// <summary>
		/// Gets a list of properties that differ between object versions.
		/// </summary>
		/// <param name="newVersion">The new altered object.</param>
		/// <param name="oldVersion">The old object to be compared against.</param>
		/// <returns>A list of differing properties.</returns>
		public static IEnumerable<PropertyValueChange> GetPropertyChanges(ObjVerEx newVersion, ObjVerEx oldVersion)
		{
			// A missing Changed array is treated as no differences.
			PropertyValueChange[] differences = new ObjVerChanges(newVersion, oldVersion).Changed ??
			                                    new PropertyValueChange[0];
			IEnumerable<PropertyValueChange> allProperties = differences;
			// With no older version every property counts as added, so empty values are left out
			// to report only properties that actually carry data.
			if (oldVersion == null)
				allProperties = allProperties.Where(p => p != null && !p.NewValue.IsEmpty());

			foreach (var change in allProperties)
			{
				if (change == null)
					continue;

				if (change.ChangeType != PropertyValueChangeType.MFPropertyValueModified)
				{
					yield return change;
					continue;
				}

				// A modification is reported only if the typed values really differ; this call
				// also writes the trace line.
				if (!ComparePropertyValues(change.OldValue, change.NewValue, newVersion.ObjVer))
					continue;
				yield return change;
			}
		}

		/// <summary>
		/// Determines whether a property is modified on a given object.
		/// </summary>
		/// <param name="obj">The object version on which to determine whether properties have changed.</param>
		/// <param name="modifiedProps">A list of modified property values.</param>
		/// <param name="deletedProps">A list of removed property values.</param>
		/// <returns>True if any value was modified.</returns>
		public static bool WasAnyPropertyModifiedOrDeleted(this ObjVerEx obj, IEnumerable<PropertyValue> modifiedProps, IEnumerable<PropertyValue> deletedProps)
		{
			return obj.ObjVer.WasAnyPropertyModifiedOrDeleted(obj.Properties, modifiedProps, deletedProps);
		}

		/// <summary>
		/// Determines whether a property is modified on a given object.
		/// </summary>
		/// <param name="obj">The object version on which to determine whether properties have changed.</param>
		/// <param name="objProperties">The current object properties.</param>
		/// <param name="modifiedProps">A list of modified property values.</param>
		/// <param name="deletedProps">A list of removed property values.</param>
		/// <returns>True if any value was modified.</returns>
		public static bool WasAnyPropertyModifiedOrDeleted(this ObjVer obj, PropertyValues objProperties, IEnumerable<PropertyValue> modifiedProps, IEnumerable<PropertyValue> deletedProps)
		{
			if (obj == null || objProperties == null)
				return false;

			// Deleted entries are checked first; the first one still missing from the object is
			// enough to return true.
			bool modified = false;
			List<PropertyValue> deleted = deletedProps?.ToList() ?? new List<PropertyValue>();
			foreach (var changedProp in deleted)
			{
				if (changedProp == null)
					continue;

				// A removed property that is no longer on the object counts as a modification.
				if (objProperties.IndexOf(changedProp.PropertyDef) != -1)
					continue;
				modified = true;
				break;
			}

			// We will compare all other properties since the item could be new (excluded modified status).
			List<PropertyValue> modifiedPropsList = modifiedProps?.ToList() ?? new List<PropertyValue>();
			foreach (var changedProp in modifiedPropsList)
			{
				if (changedProp == null)
					continue;

				// A property absent from the object compares as a null old value, so a newly added
				// non-null value counts as modified.
				var prop = objProperties.IndexOf(changedProp.PropertyDef);
				var propVal = prop != -1 ? objProperties[prop]?.Value : null;
				var changedPropVal = changedProp.Value;
				if (!ComparePropertyValues(propVal, changedPropVal, changedProp.PropertyDef, obj))
					continue;
				modified = true;
				break;
			}

			return modified;
		}

		private static bool ComparePropertyValues(PropertyValue oldValue, PropertyValue newValue, ObjVer obj)
		{
			// The definition ID is used only for the trace message; -1 when both values are null.
			var prop = oldValue?.PropertyDef ?? newValue?.PropertyDef ?? -1;
			return
				ComparePropertyValues(
					oldValue?.TypedValue,
					newValue?.TypedValue,
					prop, obj);
		}

		private static bool ComparePropertyValues(TypedValue oldValue, TypedValue newValue, int property, ObjVer obj)
		{
			var changed = CompareTypedValues(oldValue, newValue);
			Logger.Trace(!changed
				             ? "Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}."
				             : "Property {Prop} value has changed on object {Obj}, version {ObjVer} from {OldPropVal} to {NewPropVal}.",
			             property,
			             obj.TryGetObjIDString(),
			             obj.TryGetObjVerString(),
			             oldValue?.DisplayValue,
			             newValue?.DisplayValue
			);
			return changed;
		}

		/// <summary>
		/// Returns true when the values differ. Both null means equal, exactly one null means
		/// changed, and otherwise MFilesHelpers.Compare decides with 0 meaning equal.
		/// </summary>
		private static bool CompareTypedValues(TypedValue oldValue, TypedValue newValue)
		{
			if (oldValue == null
			    && newValue == null)
				return false;
			if (oldValue != null
			    && newValue != null)
			{
				int comparison = MFilesHelpers.Compare(newValue, oldValue);
				if (comparison == 0)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Removes then all properties not contained in the provided collection.
		/// </summary>
		/// <param name="obj">The object to be cleared.</param>
		/// <param name="properties">The properties that will <b>NOT</b> be removed.</param>
		public static void ResetObjectProperties(this ObjVerEx obj, PropertyValues properties)
		{
			if (obj == null || properties == null)
				return;
			// A clone is enumerated so that removing properties from obj does not alter the
			// collection being looped over.
			var currentProperties = obj.Properties?.Clone();
			if (currentProperties != null)
				foreach (PropertyValue p in currentProperties)
				{
					if (p == null)
						continue;
					// Every property, even those also present in the input, is removed first and
					// then set again from the input, so afterwards obj holds exactly the given
					// values.
					obj.RemoveProperty(p.PropertyDef);
				}

			foreach (PropertyValue p in properties)
				obj.SetProperty(p);
		}

		/// <summary>
		/// Converts an object version into a lookup.
		/// </summary>
		/// <param name="obj">The target object version.</param>
		/// <param name="exactVersion">True to flag the lookup as a versioned object reference.</param>
		/// <returns>The lookup representing the object version.</returns>
		public static Lookup ToLookup(this ObjVerEx obj, bool exactVersion)
		{
			if (obj == null)
				return null;
			Lookup lookup = new LookupClass();
			lookup.ObjectType = obj.Type;
			lookup.Item = obj.ID;
			// Without exactVersion the lookup has no Version set, so it refers to the object
			// rather than to one version.
			if (exactVersion)
				lookup.Version = obj.Version;
			// The display value and deleted flag are copied from this version and are not
			// refreshed later.
			lookup.DisplayValue = obj.Title;
			lookup.Deleted = obj.IsDeleted;
			return lookup;
		}

		/// <summary>
		/// Evaluates all searches and returns whether the file matches the expression in any of them.
		/// </summary>
		/// <param name="obj">The object version, possibly representing context, that might be used with MF Expressions
		/// on the wildcards.</param>
		/// <param name="file">The file reference.</param>
		/// <param name="wildcards">The wildcards to use.</param>
		/// <returns>True if matched.</returns>
		public static bool FilenameMatchesWildcard(this ObjVerEx obj, ObjectFile file, string wildcard)
			=> FilenameMatchesWildcard(obj, file, new[] { wildcard });

		public static bool FilenameMatchesWildcard(this ObjVerEx obj, ObjectFile file, IEnumerable<string> wildcards)
		{
			if (file == null)
				return false;
			var processedWildcards = wildcards?.ToList();
			// A null or empty wildcard list matches every non-null file.
			if (processedWildcards == null
			    || !processedWildcards.Any())
				return true;
			foreach (string w in processedWildcards)
			{
				// Placeholders in each wildcard are expanded from obj; with a null obj the source
				// is null and, if the conversion then yields no regex, the wildcard is skipped.
				var source = obj?.ExpandPlaceholderText(w, true, false);
				var regex = FileHelpers.WildcardToRegex(source);
				if (regex == null)
					continue;
				string inputString = file.GetNameForFileSystem() ?? string.Empty;
				// The one-minute timeout caps the time a wildcard pattern can spend on a single
				// name.
				if (Regex.IsMatch(inputString, regex, RegexOptions.None, TimeSpan.FromMinutes(1)))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Opens the specified file from the object.
		/// </summary>
		/// <exception cref="Exception">Thrown if file was not found.</exception>
		public static Stream GetFile(this ObjVerEx obj, string propertyExpression, IEnumerable<string> filenameWildcards)
		{
			var targetFile = FetchObjectFile(obj, propertyExpression, filenameWildcards);
			if (targetFile == null)
				throw new Exception("File was not found.");

			// The download is copied fully into memory so the download stream can be closed here;
			// the returned stream is positioned at its start.
			var content = new MemoryStream();
			using (FileDownloadStream targetStream = new FileDownloadStream(targetFile, obj.Vault,
			                                                                MFFileFormat.MFFileFormatNone))
				targetStream.CopyTo(content);
			content.Position = 0;

			return content;
		}

		/// <summary>
		///     Goes through the reference properties of the specified object and returns the first usable file in its first
		///     reference version.
		/// </summary>
		/// <param name="targetPropertyExpression">The property (expression of multiple properties) that holds the references.</param>
		/// <param name="wildcards">The list of acceptable file names.</param>
		/// <returns>The object file found or default if none were found.</returns>
		public static ObjectFile FetchObjectFile(ObjVerEx obj, string targetPropertyExpression,
		                                         IEnumerable<string> wildcards)
		{
			var originalObj = obj;
			var missingPropertyExpression = string.IsNullOrWhiteSpace(targetPropertyExpression);
			if (!missingPropertyExpression && obj != null)
			{
				// Only the first object reached through the reference expression is searched;
				// without an expression the object itself is searched.
				var expansions = obj.ExpandReferenceTree(targetPropertyExpression, true);
				obj = expansions?.FirstOrDefault();
			}

			List<ObjectFile> sourceFiles;
			// The loop body always returns, so at most one object is searched.
			while (obj != null)
			{
				// If any is a checked out object, get the version *it* was checked out from.
				if (obj.CanModify
				    && MFUtils.ObjIDString(obj.ObjID) == MFUtils.ObjIDString(originalObj.ObjID))
					obj = obj.PreviousVersion;

				if (obj == null)
					return null;

				sourceFiles = (obj.Vault?.ObjectFileOperations?.GetFiles(obj.ObjVer)
				               is ObjectFiles
				               list
					               ? list.Cast<ObjectFile>().ToList()
					               : null)
				              ?? new List<ObjectFile>();
				if (!sourceFiles.Any())
					return null;
				List<string> searches = wildcards?.ToList();
				if (searches == null
				    || !searches.Any())
					return sourceFiles.FirstOrDefault();
				// Wildcards are tried in their given order and the first file matching the
				// earliest wildcard wins; files without a usable name are skipped.
				return searches.Select(wildcard
				                  => FileHelpers.WildcardToRegex(wildcard))
				               .SelectMany(regex =>
					                           sourceFiles.Select(file => new
					                                              {
						                                              file,
						                                              name = file?.GetNameForFileSystem()
					                                              })
					                                      .Where(b =>
						                                             !string.IsNullOrWhiteSpace(b.name))
					                                      .Where(b =>
						                                             Regex.IsMatch(b.name, regex, RegexOptions.None, TimeSpan.FromMinutes(1))
					                                      )
					                                      .Select(b => b.file ))
				               .FirstOrDefault();
			}

			return null;
		}

		/// <summary>
		/// Gets the next version of an object.
		/// </summary>
		/// <param name="obj">The original version.</param>
		/// <param name="filter">An optional lambda to evaluate the history templates.</param>
		/// <returns>The next version available, or null if the object is the latest version.</returns>
		public static ObjVerEx GeNextVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
		{
			// History is reversed, so versions are walked from oldest to newest and the first
			// newer one that passes the filter is the closest next version.
			foreach (var objHist in obj?.History?.Reverse() ?? new List<ObjVerEx>())
			{
				// A null history entry stops the walk and returns null rather than being skipped.
				if (obj == null || objHist == null)
					return null;
				if (objHist.Version <= obj.Version)
					continue;
				if (filter != null && !filter(objHist))
					continue;
				return objHist;
			}

			return null;
		}

		/// <summary>
		/// Gets the next version with the specified label of an object.
		/// </summary>
		/// <param name="obj">The original version.</param>
		/// <param name="label">The string of the label. Empty is valid.</param>
		/// <param name="filter">An optional lambda to evaluate the history templates.</param>
		/// <returns>The next version available, or null if the object is the latest version.</returns>
		public static ObjVerEx GeNextLabeledVersion(
			this ObjVerEx obj,
			string label = null,
			Func<ObjVerEx, bool> filter = null
		)
		{
			foreach (var objHist in obj?.History?.Reverse() ?? new List<ObjVerEx>())
			{
				if (obj == null || objHist == null)
					return null;
				if (objHist.Version <= obj.Version)
					continue;
				// Unlabeled versions are skipped; a null label accepts any non-empty label.
				if (!objHist.HasVersionLabel(out string l))
					continue;
				if (label != null && l != label)
					continue;
				if (filter != null && !filter(objHist))
					continue;
				return objHist;
			}

			return null;
		}

		/// <summary>
		/// Gets the first version of an object.
		/// </summary>
		/// <param name="obj">The original version.</param>
		/// <param name="filter">An optional lambda to evaluate the history templates.</param>
		/// <returns>The matching version, or null if none was found.</returns>
		public static ObjVerEx GeFirstVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
		{
			// Walks oldest to newest, so the first version passing the filter is the earliest.
			foreach (var objHist in obj?.History?.Reverse() ?? new List<ObjVerEx>())
			{
				if (filter != null && !filter(objHist))
					continue;
				// A null history entry returns null rather than being skipped.
				return objHist;
			}

			return null;
		}

		/// <summary>
		/// Gets the first version with the specified label of an object.
		/// </summary>
		/// <param name="obj">The original version.</param>
		/// <param name="label">The string of the label. Empty is valid.</param>
		/// <param name="filter">An optional lambda to evaluate the history templates.</param>
		/// <returns>The matching version, or null if none was found.</returns>
		public static ObjVerEx GetFirstLabeledVersion(
			this ObjVerEx obj,
			string label = null,
			Func<ObjVerEx, bool> filter = null)
		{
			foreach (var objHist in obj?.History?.Reverse() ?? new List<ObjVerEx>())
			{
				if (!objHist.HasVersionLabel(out string l))
					continue;
				if (label != null && l != label)
					continue;
				if (filter != null && !filter(objHist))
					continue;
				return objHist;
			}

			return null;
		}

		/// <summary>
		/// Gets the latest version of an object.
		/// </summary>
		/// <param name="obj">The original version.</param>
		/// <param name="filter">An optional lambda to evaluate the history templates.</param>
		/// <returns>The matching version, or null if none was found.</returns>
		public static ObjVerEx GeLatestVersion(this ObjVerEx obj, Func<ObjVerEx, bool> filter = null)
		{
			// Without reversal the walk goes from newest to oldest, so the first match is the
			// latest.
			foreach (var objHist in obj?.History ?? new List<ObjVerEx>())
			{
				if (filter != null && !filter(objHist))
					continue;
				return objHist;
			}

			return null;
		}

		/// <summary>
		/// Gets the latest version with the specified label of an object.
		/// </summary>
		/// <param name="obj">The original version.</param>
		/// <param name="label">The string of the label. Empty is valid.</param>
		/// <param name="filter">An optional lambda to evaluate the history templates.</param>
		/// <returns>The matching version, or null if none was found.</returns>
		public static ObjVerEx GetLatestLabeledVersion(
			this ObjVerEx obj,
			string label = null,
			Func<ObjVerEx, bool> filter = null)
		{
			foreach (var objHist in obj?.History ?? new List<ObjVerEx>())
			{
				if (!objHist.HasVersionLabel(out string l))
					continue;
				if (label != null && l != label)
					continue;
				if (filter != null && !filter(objHist))
					continue;
				return objHist;
			}

			return null;
		}

		/// <summary>
		/// Determines whether the specified version has a version label.
		/// </summary>
		/// <param name="ver">The subject version.</param>
		/// <param name="label">The version label text.</param>
		/// <returns>True if the version is labeled.</returns>
		public static bool HasVersionLabel(this ObjVerEx ver, out string label)
		{
			label = ver.GetPropertyText(MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel);
			// An empty label counts the same as no label.
			return !string.IsNullOrEmpty(label);
		}

		/// <summary>
		/// Determine whether the specified version contains the specified file (by ID).
		/// </summary>
		/// <param name="ver">The subject version.</param>
		/// <param name="file">The subject file.</param>
		/// <returns>True if the file is contained in the version.</returns>
		public static bool VersionContainsFile(this ObjVerEx ver, ObjectFile file)
		{
			var files = ver.Vault.ObjectFileOperations.GetFiles(ver.ObjVer)
				is ObjectFiles list
				? list.Cast<ObjectFile>()
				: null;
			return files != null
			       && files.Any(f => f.ID == file.ID);
		}

		/// <summary>
		/// Determine whether the specified version contains the any file.
		/// </summary>
		/// <param name="ver">The subject version.</param>
		/// <returns>True if any file is contained in the version.</returns>
		public static bool VersionContainsFiles(this ObjVerEx ver)
		{
			var files = ver.Vault.ObjectFileOperations.GetFiles(ver.ObjVer)
				is ObjectFiles list
				? list.Cast<ObjectFile>()
				: null;
			return files != null
			       && files.Any();
		}

		/// <summary>
		/// Creates a version label property for the specified object.
		/// </summary>
		/// <param name="objEx">The subject object.</param>
		/// <param name="label">The label to be set.</param>
		/// <returns>The property for ready use.</returns>
		public static PropertyValue CreateVersionLabel(this ObjVerEx objEx, string label)
		{
			var def = objEx.Vault
				?.PropertyDefOperations
				?.GetPropertyDef((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel);
			// With no property definition available the label value is null.
			var typedValue =
				def != null
					? label.ConvertTo(def.DataType, objEx.Vault, true, def.ValueList, -1)
					: null;

			return new PropertyValueClass
			       {
				       PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel,
				       Value = typedValue
			       };
		}

		/// <summary>
		/// If the version was *not* labeled, attempts to set the label to a generic value.
		/// </summary>
		/// <param name="obj">The object version on which to set the label.</param>
		public static void TrySetLabel(this ObjVerEx obj)
		{
			// Only an empty label text triggers the default label; an existing label is left
			// unchanged.
			if (obj.GetPropertyText(MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel) != "")
				return;
			var prop = obj.CreateVersionLabel("Triggered by Extension Kit");
			// The label is only set on the object in memory; saving it is left to the caller.
			obj.SetProperty(prop);
		}
	}
}
