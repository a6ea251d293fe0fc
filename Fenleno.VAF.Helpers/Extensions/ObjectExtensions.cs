using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;

namespace Fenleno.VAF.Helpers.Extensions

{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Tries to set the last modified user for the same
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool TrySetModifiedBy(this ObjVerEx obj, int userID)
        {
            // Any failure, including a null object, becomes false. The caller cannot tell a null
            // input from a vault error.
            try
            {
                if (obj == null)
                    return false;

                obj.SetModifiedBy(userID);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to set the created user for the same
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool TrySetCreatedBy(this ObjVerEx obj, int userID)
        {
            // Same contract as TrySetModifiedBy: all failures are reported as false.
            try
            {
                if (obj == null)
                    return false;

                obj.SetCreatedBy(userID);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the last modified user for the supplied ObjVer
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="userID"></param>
        public static void SetModifiedBy(this ObjVer obj, Vault vault, int userID)
        {
            // Null inputs are ignored silently; vault errors from the wrapped call propagate.
            if (obj == null || vault == null)
                return;
            var wrapped = new ObjVerEx(vault, obj);
            wrapped.SetModifiedBy(userID);
        }

        /// <summary>
        /// Sets the last modified user for the supplied ObjID
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="userID"></param>
        public static void SetModifiedBy(this ObjID obj, Vault vault, int userID)
        {
            if (obj == null || vault == null)
                return;

            // The three flags ask for the latest version without including deleted objects and
            // without extra property loading. A null result leaves the object unchanged silently.
            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj, false, false, false);
            if (objVer == null)
                return;
            
            objVer.SetModifiedBy(vault, userID);
        }

        /// <summary>
        /// Sets the created user for the supplied ObjVer
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="userID"></param>
        public static void SetCreatedBy(this ObjVer obj, Vault vault, int userID)
        {
            // Null inputs are ignored silently; vault errors from the wrapped call propagate.
            if (obj == null || vault == null)
                return;
            var wrapped = new ObjVerEx(vault, obj);
            wrapped.SetCreatedBy(userID);
        }

        /// <summary>
        /// Sets the created user for the supplied ObjID
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="userID"></param>
        public static void SetCreatedBy(this ObjID obj, Vault vault, int userID)
        {
            if (obj == null || vault == null)
                return;

            // Same latest-version lookup as for SetModifiedBy; no version found means no change
            // and no error.
            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj, false, false, false);
            if (objVer == null)
                return;

            objVer.SetCreatedBy(vault, userID);
        }

        public static bool ContainsObject(this IEnumerable<ObjVerEx> col, ObjVerEx obj)
        {
            if (col == null || obj == null)
                return false;

            // Compares by the ID string of type and object, so different versions of the same
            // object count as equal.
            return col.Where(o => o != null).Select(o => o.ObjID.ObjIDString()).Contains(obj.ObjID.ObjIDString());
        }

        public static bool TryGetReferences(this ObjID obj, Vault vault, out List<ObjVerEx> references, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, bool preLoad = true, int searchTimeoutInSeconds = 60)
        {
            references = null;
            try
            {
                if (obj == null || vault == null)
                    return false;

                // Resolves the latest version first; an exception, such as for a missing object,
                // is caught and reported as false.
                return new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj, true, false)).TryGetReferences(out references, prop, objType, objClass, preLoad, searchTimeoutInSeconds);
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        public static bool TryGetReferences(this ObjVerEx obj, out List<ObjVerEx> references, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, bool preLoad = true, int searchTimeoutInSeconds=60)
        {
            references = null;
            try
            {
                if (obj == null)
                    return false;

                // Both lookups always run, even if the first fails, so partial results are still
                // returned. The method returns true only if both succeeded.
                var directRefResult = TryGetDirectReferences(obj, out var directRef, prop, objType, objClass, preLoad);
                var indirectRefResult = TryGetIndirectReferences(obj, out var indirectRef, prop, objType, objClass, searchTimeoutInSeconds);

                // Unlike GetReferences, this combined list is not deduplicated, so an object found
                // both ways appears twice.
                references = directRef ?? new List<ObjVerEx>();
                references.AddRange(indirectRef ?? new List<ObjVerEx>());

                return directRefResult && indirectRefResult;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        public static List<ObjVerEx> GetReferences(this ObjID obj, Vault vault, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, bool preLoad = true, int searchTimeoutInSeconds = 60)
        {
            if (obj == null || vault == null)
                return null;

            return new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj, true, false)).GetReferences(prop, objType, objClass, preLoad, searchTimeoutInSeconds);
        }

        public static List<ObjVerEx>  GetReferences(this ObjVerEx obj, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, bool preLoad = true, int searchTimeoutInSeconds = 60)
        {
            var references = GetDirectReferences(obj, prop, objType, objClass, preLoad) ?? new List<ObjVerEx>();
            references.AddRange(GetIndirectReferences(obj, prop, objType, objClass, searchTimeoutInSeconds) ?? new List<ObjVerEx>());
            // An object found both directly and through the search is kept once, in its first
            // position.
            return references?.UniqueObjects()?.ToList() ?? new List<ObjVerEx>();
        }

        /// <param name="obj">ObjVerEx to check for references</param>
        /// <param name="references">Retrieved reference</param>
        /// <param name="prop">Specific property on which to filter</param>
        /// <param name="objType">Specific object type on which to filter</param>
        /// <param name="objClass">Specific object class on which to filter</param>
        /// <param name="preLoad">If true, references are loaded</param>
        /// <returns>True if operation was successfull, otherwise false</returns>
        public static bool TryGetDirectReferences(this ObjVerEx obj, out List<ObjVerEx> references, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, bool preLoad = true)
        {
            references = null;
            try
            {
                references = GetDirectReferences(obj, prop, objType, objClass, preLoad);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
        
        /// <param name="obj">ObjVerEx to check for references</param>
        /// <param name="references">Retrieved reference</param>
        /// <param name="prop">Specific property on which to filter</param>
        /// <param name="objType">Specific object type on which to filter</param>
        /// <param name="objClass">Specific object class on which to filter</param>
        /// <param name="searchTimeoutInSeconds">Indirect reference searches may take long, so this is the search timeout (default 60)</param>
        /// <returns>True if operation was successfull, otherwise false</returns>
        public static bool TryGetIndirectReferences(this ObjVerEx obj, out List<ObjVerEx> references, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, int searchTimeoutInSeconds = 60)
        {
            references = null;
            try
            {
                references = GetIndirectReferences(obj, prop, objType, objClass, searchTimeoutInSeconds);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Get references to the specified object (hopefully all!), showing up in searches within multiple object types (can be resource intensive over many objects!)
        /// </summary>
        /// <param name="obj">ObjVerEx to check for references</param>
        /// <param name="prop">Specific property on which to filter</param>
        /// <param name="objType">Specific object type on which to filter</param>
        /// <param name="objClass">Specific object class on which to filter</param>
        /// <param name="searchTimeoutInSeconds">Indirect reference searches may take long, so this is the search timeout (default 60)</param>
        /// <returns></returns>
        public static List<ObjVerEx> GetIndirectReferences(this ObjVerEx obj, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, int searchTimeoutInSeconds = 60)
        {
            if (obj == null)
            {
                return new List<ObjVerEx>();
            }

            MFSearchBuilder sb = new MFSearchBuilder(obj.Vault);

            sb.Deleted(false);

            // With a property, matches only objects referencing this exact version through that
            // property. Without one, any property referencing the object counts.
            if (prop != null && !prop.IsEmpty)
            {
                sb.ReferencesExactVersion(prop, obj.ObjVer);
            }
            else
            {
                sb.ReferencesWithAnyProperty(obj.ObjID);
            }

            if (objType != null && !objType.IsEmpty)
            {
                sb.ObjType(objType);
            }
            if (objClass != null && !objClass.IsEmpty)
            {
                sb.Class(objClass);
            }

            // Relevancy ranking is disabled because the order does not matter. The 0 is passed as
            // the result-count argument, and the timeout bounds this possibly slow search.
            return sb.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, searchTimeoutInSeconds);
        }

        /// <summary>
        /// Get references to the specified object (hopefully all!), using missing properties
        /// </summary>
        /// <param name="obj">ObjVerEx to check for references</param>
        /// <param name="prop">Specific property on which to filter</param>
        /// <param name="objType">Specific object type on which to filter</param>
        /// <param name="objClass">Specific object class on which to filter</param>
        /// <param name="preLoad">If true, the objects property values will be loaded (otherwise access to props will throw)</param>
        /// <returns></returns>
        public static List<ObjVerEx> GetDirectReferences(this ObjVerEx obj, MFIdentifier prop = null, MFIdentifier objType = null, MFIdentifier objClass = null, bool preLoad = true)
        {
            if (obj == null)
            {
                return new List<ObjVerEx>();
            }

            IEnumerable<int> propsToSearch;

            if (prop == null)
            {
                // Only value lists that are real object types count, so properties on plain value
                // lists are excluded from the scan.
                var realObjTypes = new HashSet<int>(obj.Vault?.ObjectTypeOperations?.GetObjectTypes()?.Cast<ObjType>().Where(ot => ot != null).Select(ot => ot.ID)
                    ?? new int[] { });

                // With no property given, every lookup property pointing at an object type is read
                // from this object. These are the objects this object points to, read from its own
                // properties without a search.
                propsToSearch = obj.Vault?.PropertyDefOperations?.GetPropertyDefs()?.Cast<PropertyDef>()?.
                    Where(p => p != null && p.BasedOnValueList)?.
                    Where(p => realObjTypes.Contains(p.ValueList))?.
                    Select(p => p.ID);
            }
            else
            {
                // The identifier is cast to its numeric property ID.
                propsToSearch = new int[] { (int)prop };
            }

            List<ObjVerEx> references= new List<ObjVerEx>();

            foreach (var propID in propsToSearch ?? new int[] { })
            {
                //Get lookups from property
                var lookups = obj.GetLookupsFromProperty(propID);
                //convert to ObjVerEx
                var refsOfObject = lookups?.Where(l => l != null && !l.Deleted)?.Select(l => l.ToObjVerEx(obj.Vault))?.ToList();

                if (preLoad)
                {
                    // Loading happens before filtering, because the Type and Class checks below
                    // read loaded data.
                    refsOfObject?.EnsureAllLoaded();
                }

                //FILTER BY TYPE AND CLASS (we don't do that in search, as we've already got all the objects...)
                refsOfObject = refsOfObject?.
                    Where(o => objType == null || objType.ID == o?.Type)?.
                    Where(o => objClass == null || objClass.ID == o?.Class)?.
                    ToList();

                references.AddRange(refsOfObject ?? new List<ObjVerEx>());
            }

            return references;
        }

        public static IEnumerable<ObjVerEx> UniqueObjects(this IEnumerable<ObjVerEx> objects)
        {
            var objs = objects?.ToList();
            // A null or empty input is returned as is (null stays null), not as a new empty list.
            if (objs?.Any() != true)
                return objs;

            List<ObjVerEx> unique = new List<ObjVerEx>();
            HashSet<string> uniqueIDs = new HashSet<string>();

            foreach (var vo in objs)
            {
                // Entries without an ID are dropped from the output.
                if (vo?.ObjID == null)
                    continue;

                var id = vo.ObjID.ObjIDString();

                // The first occurrence wins, which keeps the input order.
                if (!uniqueIDs.Contains(id))
                {
                    unique.Add(vo);
                }
                uniqueIDs.Add(id);
            }

            return unique;
        }

        /// <summary>
        /// These are marked obsolete with error set to true, so any call fails to compile. The
        /// format shown is "(type-id)", for example "(0-42)".
        /// </summary>
        [Obsolete("Please use MFUtilsExtensions.TryGetObjIDString instead.", true)]
        public static string UniqueObjectID(this ObjVerEx obj)
        {
            if (obj == null)
                return null;
            return UniqueObjectID(obj.Type, obj.ID);
        }

        [Obsolete("Please use MFUtilsExtensions.TryGetObjIDString instead.", true)]
        public static string UniqueObjectID(this ObjVer obj)
        {
            if (obj == null)
                return null;

            return UniqueObjectID(obj.Type, obj.ID);
        }

        [Obsolete("Please use MFUtilsExtensions.TryGetObjIDString instead.", true)]
        public static string UniqueObjectID(this ObjID obj)
        {
            if (obj == null)
                return null;

            return UniqueObjectID(obj.Type, obj.ID);
        }

        [Obsolete("Please use MFUtilsExtensions.TryGetObjIDString instead.", true)]
        public static string UniqueObjectID(int typeID, int objectID)
        {
            return $"({typeID}-{objectID})";
        }


        /// <summary>
        /// Returns an object with no error reporting
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="objectTypeId"></param>
        /// <param name="objectClassId"></param>
        /// <param name="name"></param>
        /// <param name="searchTimeoutInSeconds"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public static ObjVerEx TryGetObject(this Vault vault, int objectTypeId, int objectClassId, string name, int searchTimeoutInSeconds = 60, SearchConditions conditions = null)
        {

            try
            {
                return GetObject(vault, objectTypeId, objectClassId, name, searchTimeoutInSeconds, conditions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the object with the supplied objectTypeId, objectClassId and name. Class must be defined base on supplied type. 
        /// Searches on the name property of the object class
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="objectTypeId"></param>
        /// <param name="objectClassId"></param>
        /// <param name="name"></param>
        /// <param name="searchTimeoutInSeconds"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public static ObjVerEx GetObject(this Vault vault, int objectTypeId, int objectClassId, string name, int searchTimeoutInSeconds = 60, SearchConditions conditions = null)
        {
            // The class's NamePropertyDef tells which property holds the name, so the search works
            // for classes whose name is not the default title property.
            var nameIdentifier = vault?.ClassOperations?.GetObjectClass(objectClassId)?.NamePropertyDef;
            if (nameIdentifier == null)
            {
                throw new Exception("Unrecognized object class.");
            }

            var nameProperty = vault?.PropertyDefOperations?.GetPropertyDef((int)nameIdentifier);
            if (nameProperty == null)
            {
                throw new Exception("Unrecognized name property on specified object class.");
            }

            var sb = new MFSearchBuilder(vault);

            sb.ObjType(objectTypeId);
            sb.Class(objectClassId);

            // The property's data type is passed so the condition is built for the right value
            // type.
            sb.Property((int)nameIdentifier, nameProperty.DataType, name);

            sb.Deleted(false);

            // Caller conditions are appended after the built-in ones and narrow the match further.
            foreach (SearchCondition cond in conditions?.Cast<SearchCondition>() ?? new SearchCondition[] { })
            {
                sb.Conditions?.Add(-1, cond);
            }
            
            return sb.FindOneEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, searchTimeoutInSeconds);
        }

        /// <summary>
        /// Wrapper for GetObject
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="objectTypeId"></param>
        /// <param name="id"></param>
        /// <param name="searchTimeoutInSeconds"></param>
        /// <returns></returns>
        public static ObjVerEx TryGetObject(this Vault vault, int objectTypeId, int id, int searchTimeoutInSeconds = 60)
        {

            try
            {
                return GetObject(vault, objectTypeId, id, searchTimeoutInSeconds);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an object
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="objectTypeId"></param>
        /// <param name="id"></param>
        /// <param name="searchTimeoutInSeconds"></param>
        /// <returns></returns>
        public static ObjVerEx GetObject(this Vault vault, int objectTypeId, int id, int searchTimeoutInSeconds = 60)
        {
            var sb = new MFSearchBuilder(vault);

            sb.ObjType(objectTypeId);
            // Searches by type and internal ID instead of reading the object directly, so a
            // deleted object yields no result rather than being returned.
            sb.Object(id);

            sb.Deleted(false);
        
            return sb.FindOneEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, searchTimeoutInSeconds);
        }

        /// <summary>
        /// Wrapper for GetObject
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="title"></param>
        /// <param name="objTypeID"></param>
        /// <param name="searchTimeoutInSeconds"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public static ObjVerEx TryGetObject(this Vault vault, string title, int objTypeID, int searchTimeoutInSeconds, SearchConditions conditions = null)
        {
           
            try
            {
                return GetObject(vault, title, objTypeID, searchTimeoutInSeconds, conditions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an object
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="title"></param>
        /// <param name="objTypeID"></param>
        /// <param name="searchTimeoutInSeconds"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public static ObjVerEx GetObject(this Vault vault, string title, int objTypeID, int searchTimeoutInSeconds, SearchConditions conditions = null)
        {
            var sb = new MFSearchBuilder(vault);

            sb.ObjType(objTypeID);

            sb.Deleted(false);

            // Matches on the built-in name-or-title condition rather than a class-specific name
            // property, so it works without knowing the class.
            sb.Conditions.NameOrTitle(title);
            
            // Extra conditions are appended at the end (index -1) and ANDed with the type, deleted
            // and title conditions.
            foreach (SearchCondition cond in conditions?.Cast<SearchCondition>() ?? new SearchCondition[] { })
            {
                sb.Conditions?.Add(-1, cond);
            }

            // FindOneEx returns a single object; with relevancy ranking disabled, which match is
            // returned when several share the title is not defined by this code.
            return sb.FindOneEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, searchTimeoutInSeconds);
        }


        public static IEnumerable<ObjVerEx> GetOrCreateObjects(this Vault vault, IEnumerable<string> titles, int objTypeID, int classID, int searchTimeoutInSeconds, SearchConditions additionalConditions = null)
        {
            var objs = new List<ObjVerEx>();
            // Titles are processed one at a time in input order. A duplicate title finds the
            // object created for its first occurrence, provided the search already sees it; both
            // results are then added.
            foreach(var title in titles ?? new string[] { })
            {
                var obj = vault.GetOrCreateObject(title, objTypeID, classID, searchTimeoutInSeconds, additionalConditions);
                // A null result (possible only from the Try path inside GetOrCreateObject) is left
                // out, so the output can be shorter than the input.
                if (obj != null)
                    objs.Add(obj);
            }

            return objs;
        }

        public static IEnumerable<ObjVerEx> GetOrCreateObjects(this Vault vault, string titles, int objTypeID, int classID, int searchTimeoutInSeconds, string itemsSeparator = ";", SearchConditions additionalConditions = null)
        {
            // Empty entries are dropped, so "a;;b" yields two titles. Entries are not trimmed, so
            // "a; b" searches for " b" with its leading space.
            var titleList = titles?.Split(new string[] { itemsSeparator }, StringSplitOptions.RemoveEmptyEntries) ?? new string[] { };
            return vault.GetOrCreateObjects(titleList, objTypeID, classID, searchTimeoutInSeconds, additionalConditions);
        }

        public static IEnumerable<ObjVerEx> GetObjects(this Vault vault, IEnumerable<string> titles, int objTypeID, int searchTimeoutInSeconds, int classId = -1, SearchConditions additionalConditions = null)
        {
            var objs = new List<ObjVerEx>();
            foreach (var title in titles ?? new string[] { })
            {
                // With a class, lookup failures are swallowed and the title is skipped; without a
                // class, GetObject is called directly, so a failed search throws and aborts the
                // whole list.
                var obj = classId > -1 ? vault.TryGetObject(objTypeID, classId, title, searchTimeoutInSeconds, additionalConditions): vault.GetObject(title, objTypeID, searchTimeoutInSeconds, additionalConditions);
                if (obj != null)
                    objs.Add(obj);
            }

            return objs;
        }

        public static IEnumerable<ObjVerEx> GetObjects(this Vault vault, string titles, int objTypeID, int searchTimeoutInSeconds, int classId = -1, string itemsSeparator = ";", SearchConditions additionalConditions = null)
        {
            // Same splitting rule as in GetOrCreateObjects: empty entries are dropped and spaces
            // are kept.
            var titleList = titles?.Split(new string[] { itemsSeparator }, StringSplitOptions.RemoveEmptyEntries) ?? new string[] { };
            return vault.GetObjects(titleList, objTypeID, searchTimeoutInSeconds, classId, additionalConditions);
        }

        public static ObjVerEx TryGetOrCreateObject(this Vault vault, string title, int objTypeID, int classID, int searchTimeoutInSeconds, SearchConditions additionalConditions = null)
        {
            try
            {
                return vault.GetOrCreateObject(title, objTypeID, classID, searchTimeoutInSeconds, additionalConditions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ObjVerEx GetOrCreateObject(this Vault vault, string title, int objTypeID, int classID, int searchTimeoutInSeconds, SearchConditions additionalConditions = null)
        {
            // Both the lookup and the creation need the object operations, so a vault without them
            // is rejected up front instead of partway through.
            if (vault?.ObjectOperations == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }
            // A class ID of -1 or below means "any class": the lookup then matches on name or
            // title within the type only. Otherwise the class's own name property is searched
            // through the Try variant, so a lookup failure yields null and falls through to
            // creation.
            var obj = classID > -1 ? vault.TryGetObject(objTypeID, classID, title, searchTimeoutInSeconds, additionalConditions): vault.GetObject(title, objTypeID, searchTimeoutInSeconds, additionalConditions);
            if (obj != null)
            {
                return obj;
            }

            var classOperations = vault.ClassOperations;

            // A class belongs to exactly one object type. Creating with a mismatched pair is
            // rejected here with a descriptive message rather than leaving it to the vault call. A
            // null admin record also fails this comparison and throws.
            if (classOperations?.GetObjectClassAdmin(classID)?.ObjectType != objTypeID)
            {
                throw new ArgumentException(
                    $"Creating object with type {objTypeID} and class {classID} failed. Class does not belong to specified object type.");
            }

            var builder = new MFPropertyValuesBuilder(vault);
            builder.SetTitle(title, classID);
            builder.SetClass(classID);
          
            // Creates the object in one call and returns only its numeric ID; the type must match
            // the class's owning type, which the check above has already enforced.
            var id = (vault.ObjectOperations as IVaultObjectOperations).CreateNewObjectExQuick(objTypeID, builder.Values, null, false, true, null);

            // The new object is addressed as version 1 of the returned ID, written as
            // "(type-id-1)"; this assumes the creation produced exactly one version and that
            // ObjVerEx.Parse accepts this textual form.
            return ObjVerEx.Parse(vault, $"({objTypeID}-{id}-1)");
        }
    }
}
