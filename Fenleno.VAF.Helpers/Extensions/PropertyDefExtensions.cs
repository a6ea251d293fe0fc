/*
 * Resolves property definitions from text expressions and rewrites one property's value across
 * vault objects. GetPropDefByExpression normalises an expression and hands the resulting ID or
 * alias to GetPropDefByIdOrAlias. The recalculation methods either search the vault for
 * non-deleted objects where the property is not missing or take a given sequence, then pass each
 * object to RecalculatePropertyInObject. That method runs the supplied delegate and saves only
 * when the result differs from the stored value. The sequential and parallel variants differ only
 * in how these per-object calls are scheduled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class PropertyDefExtensions
    {
        public static PropertyDef GetPropDefByExpression(this Vault vault, string propExpression)
        {
            if (vault == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            if (string.IsNullOrWhiteSpace(propExpression))
            {
                return null;
            }

            // Percent signs and an optional PROPERTY_ prefix are removed, so "%PROPERTY_100%" and
            // "100" both reduce to "100".
            string idAsString = propExpression.Trim('%');

            if (idAsString.StartsWith("PROPERTY_"))
                idAsString = idAsString.Substring("PROPERTY_".Length);

            if (idAsString.StartsWith("{") && idAsString.EndsWith("}"))
            {
                // Guid.TryParse accepts the braced form, so a braced GUID is turned into its
                // numeric ID by the vault, while any other braced text loses its braces and is
                // treated as an alias.
                if (Guid.TryParse(idAsString, out var _))
                {
                    idAsString = vault.PropertyDefOperations?.GetPropertyDefIDByGUID(idAsString).ToString();
                }
                else
                {
                    idAsString = idAsString.Substring(1, idAsString.Length - 2);
                }
            }

            return vault.GetPropDefByIdOrAlias(idAsString);
        }

        public static PropertyDef GetPropDefByIdOrAlias(this Vault vault, string propAliasOrId)
        {
            if (vault == null || string.IsNullOrEmpty(propAliasOrId))
            {
                return null;
            }

            // Any exception from either vault lookup is caught and reported as null, so callers
            // see a missing definition rather than an error.
            try
            {
                // A numeric string is used directly as the ID and anything else goes through the
                // alias lookup; a null PropertyDefOperations leaves propId null, giving a null
                // result.
                int? propId = int.TryParse(propAliasOrId, out int x) ? x : vault.PropertyDefOperations?.GetPropertyDefIDByAlias(propAliasOrId);
                return propId == null ? null : vault.PropertyDefOperations?.GetPropertyDef((int)propId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shared by all recalculation methods, including the parallel workers, for progress and
        /// per-object failure messages.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void RecalculatePropertyInAllObjects(this PropertyDef prop, Func<ObjVerEx, object> propCalculationAction, Vault vault, int searchTimeoutInSeconds = 60)
        {
            var objects = FindObjectsWithProperty(prop, vault, searchTimeoutInSeconds);
            // A null prop or vault makes the search return null, and nothing is recalculated.
            if (objects == null)
                return;

            prop.RecalculatePropertyInObjects(propCalculationAction, objects);
        }

        public static void RecalculatePropertyInAllObjectsParallel(this PropertyDef prop, Func<ObjVerEx, object> propCalculationAction, Vault vault, int searchTimeoutInSeconds = 60)
        {
            var objects = FindObjectsWithProperty(prop, vault, searchTimeoutInSeconds);
            if (objects == null)
                return;

            prop.RecalculatePropertyInObjectsParallel(propCalculationAction, objects);
        }

        public static void RecalculatePropertyInObjects(this PropertyDef prop, Func<ObjVerEx, object> propCalculationAction, IEnumerable<ObjVerEx> objects)
        {
            // The sequence is materialised once, so the count in the log and the loop use the same
            // objects.
            var objectsList = objects?.ToList();
            if (objectsList == null || prop == null)
                return;

            Logger.Debug("Recalculating property {prop} in {cnt} objects.", prop.ID, objectsList.Count);

            foreach (var obj in objectsList)
            {
                RecalculatePropertyInObject(prop, obj, propCalculationAction);
            }

            Logger.Debug("Recalculated property {prop} in {cnt} objects.", prop.ID, objectsList.Count);
        }

        public static void RecalculatePropertyInObjectsParallel(this PropertyDef prop, Func<ObjVerEx, object> propCalculationAction, IEnumerable<ObjVerEx> objects)
        {
            if (objects == null || prop == null)
                return;

            var objectsList = objects.ToList();
            Logger.Debug("Recalculating property {prop} in {cnt} objects.", prop.ID, objectsList.Count);

            // At most four objects are processed at a time, so the delegate can run on several
            // threads concurrently.
            System.Threading.Tasks.Parallel.ForEach(objectsList, new System.Threading.Tasks.ParallelOptions() { MaxDegreeOfParallelism = 4 }, (ObjVerEx obj) =>
            {
                RecalculatePropertyInObject(prop, obj, propCalculationAction);
            });

            Logger.Debug("Recalculated property {prop} in {cnt} objects.", prop.ID, objectsList.Count);
        }

        private static void RecalculatePropertyInObject(PropertyDef prop, ObjVerEx obj, Func<ObjVerEx, object> propCalculationAction)
        {
            if (prop == null || obj == null)
                return;

            try
            {
                // Null when the object has no such property or no typed value for it.
                object origVal = obj.GetProperty(prop.ID)?.TypedValue?.Value;

                object calcVal = propCalculationAction?.Invoke(obj);

                // object.Equals compares the boxed values including their type, so a boxed int 5
                // against a boxed long 5 counts as different and triggers a save.
                if (!Equals(calcVal, origVal))
                {
                    obj.SetProperty(prop.ID, prop.DataType, calcVal);
                    // Saving only on a difference means unchanged objects are not written back.
                    obj.SaveProperties();
                }
            }
            catch (Exception e)
            {
                // A failure on one object is logged and the remaining objects are still processed.
                Logger.Warn(e, "Error recalculating property {prop} on object {obj}.", prop.ID, obj.TryGetObjIDString());
            }
        }

        private static IEnumerable<ObjVerEx> FindObjectsWithProperty(PropertyDef prop, Vault vault, int searchTimeoutInSeconds)
        {
            if (prop == null || vault == null)
                return null;

            // Only non-deleted objects where the property is not missing are returned, with the
            // search timeout given in seconds.
            return new MFSearchBuilder(vault)
                .Deleted(false)
                .PropertyNotMissing(prop.ID)
                .FindEx(MFSearchFlags.MFSearchFlagReturnOnlyTitleProps, false, 0, searchTimeoutInSeconds);
        }
    }
}
