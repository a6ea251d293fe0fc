/*
 * Extension helpers over the M-Files API that wrap vault lookups, property checks and value
 * comparisons. Most failures come back as null, false or an empty result instead of an exception,
 * and some of them log a warning through NLog. Property-value comparison goes through Compare,
 * which handles missing values before CompareInternal treats lookups with matching item IDs as
 * equal. SetForcedWorkflow adds Workflow and State properties from the class definition when the
 * caller did not supply both. ToPropertyValues removes duplicates by property definition with
 * ToDistinct and then builds a PropertyValues collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;


namespace Fenleno.ExtensionKit.Common.Helpers;


public static partial class MFilesHelpers
{
    /// <summary>
    /// Shared logger for the warnings written by GetPropertyDef and TryLoadFullHistory.
    /// </summary>
    private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Returns the property definition, or null when the identifier is null or has no resolved ID,
    /// the vault chain yields null, or the lookup throws; each of these paths logs a warning, so
    /// callers must check for null rather than catch.
    /// </summary>
    public static MFilesAPI.PropertyDef GetPropertyDef(this MFilesAPI.Vault vault, MFIdentifier property)
    {
        // A null identifier makes the null-conditional yield null, which also fails the "!= true"
        // test.
        if (property?.IsIDAvailable != true)
        {
            Log.Warn($"Invalid property {property}.");
            return null;
        }

        try
        {
            var pd = vault?.PropertyDefOperations?.GetPropertyDef(property);
            if (pd is null)
            {
                // Thrown only so the not-found case reaches the same warning-and-null path as an
                // API failure.
                throw new Exception($"Property definition not found for property {property}");

            }
            else
            {
                return pd;
            }
        }
        catch (Exception ex)
        {
            Log.Warn(ex, $"Invalid property {property}.");
            return null;
        }
    }

    /// <summary>
    /// True when the object already carries the property, or when the object's class lists it among
    /// its associated property definitions even though this version does not have it set.
    /// </summary>
    public static bool ExistsOnObjectOrClass(this MFIdentifier property, ObjVerEx obj)
    {
        if (obj is null || property is null || property.IsIDAvailable != true)
        {
            return false;
        }

        // Checked first so the class lookup is skipped when the object already has the property.
        if (obj.HasProperty(property))
        {
            return true;
        }
        try
        {
            // Any null along this chain, or any exception from the class lookup, ends in false.
            var associatedPropertyDefs = obj.Vault?.ClassOperations?.GetObjectClass(obj.Class)?.AssociatedPropertyDefs?.Cast<AssociatedPropertyDef>();
            // Matches on the numeric property ID; a null sequence gives null, which "== true"
            // turns into false.
            return associatedPropertyDefs?.Any(pd => pd != null && pd.PropertyDef == property.ID) == true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// True for either the built-in Workflow or State property; null or an identifier without a
    /// resolved ID gives false.
    /// </summary>
    public static bool IsWorkflowBasedProperty(this MFIdentifier pr)
    {
        return pr.IsWorkflowProperty() || pr.IsStateProperty();
    }

    public static bool IsWorkflowProperty(this MFIdentifier pr)
    {
        return pr?.IsIDAvailable == true && pr.ID == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow;
    }

    public static bool IsStateProperty(this MFIdentifier pr)
    {
        return pr?.IsIDAvailable == true && pr.ID == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState;
    }

    /// <summary>
    /// These overloads test PropertyDef directly; a null value gives a null int?, which never
    /// equals the built-in ID, so the result is false.
    /// </summary>
    public static bool IsWorkflowBasedProperty(this MFilesAPI.PropertyValue pr)
    {
        return pr.IsWorkflowProperty() || pr.IsStateProperty();
    }

    public static bool IsWorkflowProperty(this MFilesAPI.PropertyValue pr)
    {
        return pr?.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow;
    }

    public static bool IsStateProperty(this MFilesAPI.PropertyValue pr)
    {
        return pr?.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState;
    }

    /// <summary>
    /// Never returns null: a null object, a null history or an exception all give an empty list,
    /// and only the exception is logged.
    /// </summary>
    public static IEnumerable<ObjVerEx> TryLoadFullHistory(this ObjVerEx obj)
    {
        if (obj is null)
            return new List<ObjVerEx>();
        try
        {
            var history = obj.LoadFullHistory();
            if (history is null)
            {
                history = new List<ObjVerEx>();
            }
            return history;
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Error loading history of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
        }
        return new List<ObjVerEx>();
    }

    /// <summary>
    /// Compares the typed values of two property values; a null property counts the same as a
    /// missing value.
    /// </summary>
    public static int Compare(this PropertyValue oldValue, PropertyValue newValue)
    {
        return Compare(oldValue?.Value, newValue?.Value);
    }

    /// <summary>
    /// Because native TypedValue.CompareTo can't correctly compare values of different type, we decided to modify the
    ///  result here. The behavior is following:
    /// If values are the same according to CompareTo method, they are also the same in this method
    /// If values are different, we are basically giving priority to CompareTo method, however:
    /// 1) if only the new value is missing, -1 is returned; if only the old value is missing, 1 is returned
    /// 2) we are handling one exception - if CompareTo returns that the lookup is not the same, but datatypes are the same
    ///     and the lookup id is the same, we are considering this NOT AS A DIFFERENCE
    /// </summary>
    public static int Compare(this MFilesAPI.TypedValue oldValue, MFilesAPI.TypedValue newValue)
    {
        // Example: (null, x) gives 1, (null, null) gives 0, (x, null) gives -1; only when both
        // values exist does CompareInternal run.
        return oldValue switch
        {
            null when newValue is not null => 1,
            null => 0,
            not null when newValue is null => -1,
            _ => CompareInternal(oldValue, newValue),
        };
    }

    private static int CompareInternal(MFilesAPI.TypedValue oldValue, MFilesAPI.TypedValue newValue)
    {
        int result = oldValue.CompareTo(newValue);
        if (result == 0)
        {
            return result;
        }

        // Values of different data types keep the CompareTo result unchanged.
        if (oldValue.DataType != newValue.DataType)
        {
            return result;
        }
        switch (oldValue.DataType)
        {
            case MFDataType.MFDatatypeLookup:
                Lookup oldLookup = oldValue.GetValueAsLookup();
                Lookup newLookup = newValue.GetValueAsLookup();
                // Only item IDs are compared, so other lookup fields are ignored; two null lookups
                // also compare equal here.
                if (oldLookup?.Item == newLookup?.Item)
                {
                    return 0;
                }
                break;
            // Item ID lists are compared in order, so {1,2} against {2,1} keeps the nonzero
            // CompareTo result; a missing list becomes empty, so null and empty compare equal.
            case MFDataType.MFDatatypeMultiSelectLookup:
                var oldLookups = oldValue.GetValueAsLookups();
                var oldLookupIds = oldLookups is null
                    ? null
                    : oldLookups.Cast<Lookup>()?.Select(i => i.Item);
                if (oldLookupIds is null)
                {
                    oldLookupIds = new List<int>();
                }
                var newLookups = newValue.GetValueAsLookups();
                var newLookupIds = newLookups is null
                    ? null
                    : newLookups.Cast<Lookup>()?.Select(i => i.Item);
                if (newLookupIds is null)
                {
                    newLookupIds = new List<int>();
                }


                if (oldLookupIds.SequenceEqual(newLookupIds))
                {
                    return 0;
                }
                else
                {
                    return result;
                }
        }

        // Data types other than the two lookup kinds keep the CompareTo result.
        return result;
    }

    /// <summary>
    /// Returns the item of a single-select lookup or the first item of a multi-select one; null for
    /// null input, other data types or an empty list.
    /// </summary>
    public static int? GetLookupId(this MFilesAPI.TypedValue tv)
    {
        switch (tv)
        {
            case not null when tv.DataType == MFDataType.MFDatatypeLookup:
                Lookup lk = tv.GetValueAsLookup();
                return lk?.Item;
            case not null when tv.DataType == MFDataType.MFDatatypeMultiSelectLookup:
                Lookups lks = tv.GetValueAsLookups();
                var lookups = lks?.Cast<Lookup>();
                var lookup = lookups?.FirstOrDefault();
                return lookup?.Item;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns every lookup item ID in stored order, skipping null entries; null input or a
    /// non-lookup type gives an empty list.
    /// </summary>
    public static IEnumerable<int> GetLookupIds(this MFilesAPI.TypedValue tv)
    {
        List<int> lookupIds = new List<int>();
        if (tv is null)
        {
            return lookupIds;
        }
        switch (tv)
        {
            case not null when tv.DataType == MFDataType.MFDatatypeLookup:
                int? singleLookupId = tv?.GetValueAsLookup()?.Item;
                if (singleLookupId != null)
                {
                    lookupIds.Add(singleLookupId.Value);
                }
                break;
            case not null when tv.DataType == MFDataType.MFDatatypeMultiSelectLookup:
                Lookups manyLookups = tv.GetValueAsLookups();
                var manyLookupIds = manyLookups?.Cast<Lookup>()?.Select(l => l is not null ? (int?)l.Item : null);
                if (manyLookupIds is not null)
                {
                    // Null Lookup entries were mapped to null above and are dropped here.
                    var manyExistingLookupIds = manyLookupIds.Where(i => i.HasValue)?.Select(i => i.Value);
                    lookupIds = manyExistingLookupIds?.ToList();
                }
                break;
        }

        return lookupIds;
    }

    /// <summary>
    /// Adds Workflow and State to a property collection for an object of class objClass; the vault
    /// is used without a null check, so it must not be null when either property is missing.
    /// </summary>
    public static void SetForcedWorkflow(this MFilesAPI.PropertyValues propsCollection, int objClass, MFilesAPI.Vault vault)
    {
        bool hasSymWorkflowProperty = propsCollection.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow, out var symWorkflowProp);
        bool hasSymStateProperty = propsCollection.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState, out var symStateProp);

        // If both properties are already present, nothing is added.
        if (hasSymWorkflowProperty && hasSymStateProperty) // if SFD with State/Workflow directly specified, no need to check forced workflow
        {
            return;
        }

        if (!hasSymWorkflowProperty)
        {
            // A workflow is only added when the class forces one, and it is taken from the class
            // record as a lookup value.
            var objClassRecord = vault.ClassOperations.GetObjectClass(objClass);
            if (objClassRecord.ForceWorkflow)
            {
                symWorkflowProp = new PropertyValueClass()
                {
                    PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow,
                };
                symWorkflowProp.TypedValue.SetValue(MFDataType.MFDatatypeLookup, objClassRecord.Workflow);
                // Index -1 appends the new value to the end of the collection.
                propsCollection.Add(-1, symWorkflowProp);
            }
        }

        // State is filled whenever a non-empty workflow value is present, whether the caller
        // supplied it or it was just added from the class.
        if (!hasSymStateProperty && symWorkflowProp is not null && symWorkflowProp.IsEmpty() == false)
        {
            // The first state returned for the workflow is used as the default; if the workflow
            // has no states, nothing is added.
            var defaultState = vault.WorkflowOperations.GetWorkflowStates(symWorkflowProp.TypedValue.GetValueAsLookup().Item)?.Cast<State>()?.FirstOrDefault();
            if (defaultState is null)
            {
                return;
            }
            symStateProp = new PropertyValueClass()
            {
                PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState
            };
            symStateProp.TypedValue.SetValue(MFDataType.MFDatatypeLookup, defaultState.ID);
            propsCollection.Add(-1, symStateProp);
        }
    }

    /// <summary>
    /// Builds the built-in Single File Object property holding the given boolean, e.g.
    /// true.CreateSfdProperty() marks the object as a single-file object.
    /// </summary>
    public static MFilesAPI.PropertyValue CreateSfdProperty(this bool value)
    {
        var pv = new MFilesAPI.PropertyValueClass()
        {
            PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject,
            TypedValue = new MFilesAPI.TypedValueClass(),
        };
        var tv = pv.TypedValue;
        // If no typed value is available, the property is returned without a value set.
        if (tv is null)
        {
            return pv;
        }

        tv.SetValue(MFDataType.MFDatatypeBoolean, value);
        return pv;
    }

    /// <summary>
    /// Keeps one value per PropertyDef, and the last one in input order wins: for [A(100)=x, B(0),
    /// A(100)=y] the value for 100 is y. Null entries are dropped and null input gives null.
    /// </summary>
    public static IEnumerable<MFilesAPI.PropertyValue> ToDistinct(this IEnumerable<MFilesAPI.PropertyValue> properties)
    {
        if (properties is null)
        {
            return null;
        }
        var valuesByPropertyDef = new Dictionary<int, MFilesAPI.PropertyValue>();
        foreach (var p in properties)
        {
            if (p != null)
            {
                valuesByPropertyDef[p.PropertyDef] = p;
            }
        }
        return valuesByPropertyDef.Values.ToList();
    }

    /// <summary>
    /// Null input gives null; otherwise duplicates are removed through ToDistinct and each
    /// remaining value is appended to a new collection.
    /// </summary>
    public static PropertyValues ToPropertyValues(this IEnumerable<PropertyValue> updatedProperties)
    {
        List<PropertyValue> updatedPropertiesList = updatedProperties?.ToDistinct()?.ToList();
        if (updatedPropertiesList == null)
        {
            return null;
        }
        var propsCollection = new PropertyValuesClass();

        foreach (var pv in updatedPropertiesList)
        {
            if (pv != null)
            {
                propsCollection.Add(-1, pv);
            }
        }

        return propsCollection;
    }

}
