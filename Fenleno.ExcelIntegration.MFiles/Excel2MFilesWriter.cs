/*
 * Turns the values of a DataTable into M-Files PropertyValue objects, one per cell of each mapped
 * column, using the column mappings held in the configuration. WriteData and TryWriteData both
 * walk the mappings in order and then each row of the mapped column. Text and multi-select
 * mappings go to WriteSingleValue, which picks a typed value by the target property's data type
 * through CreateTypedValue. All other result types go to WriteLookupSingleValue, which resolves
 * object or value-list lookups through the helper classes. WriteData is lazy and lets exceptions
 * escape, while TryWriteData runs eagerly and collects failures as exceptions instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExcelIntegration.MFiles.Configuration;
using Fenleno.ExcelIntegration.MFiles.Exceptions;
using Fenleno.ExcelIntegration.MFiles.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.ExcelIntegration.Core;
using Exception = System.Exception;
using NLog;
using Fenleno.ExcelIntegration.Core.Common;

namespace Fenleno.ExcelIntegration.MFiles;

/// <summary>
/// Enables writing Excel data (<see cref="DataTable"/>) to the M-Files vault.
/// </summary>
public class Excel2MFilesWriter : IExcelWriter<PropertyValue>
{
    /// <summary>
    /// Shared by all instances; only TryWriteSingleValue uses it, to log each failed cell before
    /// that cell becomes an error entry.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Used to look up property definitions and, through the helpers, to find or create lookup
    /// items.
    /// </summary>
    public Vault Vault { get; }
    /// <summary>
    /// Its Mappings list drives both write methods; a null configuration or a null list makes them
    /// produce nothing.
    /// </summary>
    public Excel2MFilesWriterConfiguration Configuration { get; }

    /// <summary>
    /// Constructor for the <see cref="Excel2MFilesWriter"/> class which requires an <see cref="Vault"/> instance
    /// and <see cref="Excel2MFilesWriterConfiguration"/> configuration instance.
    /// </summary>
    /// <param name="vault">The <see cref="Vault"/> instance.</param>
    /// <param name="configuration">The <see cref="Excel2MFilesWriterConfiguration"/> configuration instance.</param>
    public Excel2MFilesWriter(Vault vault, Excel2MFilesWriterConfiguration configuration)
    {
        Vault = vault;
        Configuration = configuration;
    }

    /// <summary>
    /// Method for writing <see cref="DataTable"/> to MFiles vault based on instance <see cref="Excel2MFilesWriterConfiguration"/> mappings.
    /// </summary>
    /// <param name="data">The <see cref="DataTable"/> data to write.</param>
    /// <returns>List of <see cref="PropertyValue"/> results from writing the data.</returns>
    public IEnumerable<PropertyValue> WriteData(DataTable data, string dbSchema = null)
    {
        // Because this method is an iterator, none of this runs until the caller enumerates the
        // result, and exceptions surface during enumeration rather than at the call.
        if (Configuration?.Mappings == null)
            yield break;

        // Output is grouped by mapping, not by row: with two mappings and three rows, the first
        // three values come from the first mapping's column and the last three from the second.
        foreach (var mapping in Configuration.Mappings)
        {
            if (mapping == null) continue;

            var columnRows = data.GetValuesOfColumn(mapping.DataTableColumn);
            // A column that yields null values is skipped without error.
            if (columnRows == null) continue;

            foreach (var row in columnRows)
            {
                // Text and MultiSelect mappings take the data-type driven path; every other result
                // type, including ObjectType and ValueList, takes the lookup path. Exceptions from
                // either are not caught here and end the enumeration.
                yield return mapping.ResultType switch
                {
                    MFilesPropertyType.Text or MFilesPropertyType.MultiSelect => WriteSingleValue(row,
                        mapping.TargetProperty, mapping.ClassID,
                        mapping.CreateIfDoesNotExist,
                        mapping.ItemsSeparator, mapping.ItemFormat, mapping.Culture),
                    _ => WriteLookupSingleValue(row, mapping)
                };
            }
        }
    }

    /// <summary>
    /// Builds a property value for object- or value-list-based lookups. A missing property
    /// definition throws PropertyNotFoundException directly, while any failure after that is
    /// wrapped in PropertyCreationException carrying the target property and the raw cell value.
    /// </summary>
    private PropertyValue WriteLookupSingleValue(object value, ColumnMapping mapping)
    {
        var propDef = Vault.TryGetPropertyDef(mapping.TargetProperty);
        if (propDef == null)
        {
            throw new PropertyNotFoundException(mapping.TargetProperty);
        }

        #region Checks

        // When the mapping's object type ID is -1 and the property is based on a value list, the
        // ID is replaced by that value list's ID. This writes into the mapping object itself, so
        // the change persists for later rows and for later calls that use the same configuration.
        mapping.ResultObjectType.ID = mapping.ResultObjectType.ID == -1 && propDef.BasedOnValueList
            ? propDef.ValueList
            : mapping.ResultObjectType.ID;

        #endregion
        try
        {
            var stringResult = Convert.ToString(value);
            TypedValue typedValue;
            // Empty cells produce an empty typed value of the property's own data type instead of
            // going through a lookup.
            if (stringResult == null || stringResult == "")
            {
                var emptyTypedValue = propDef.DataType.CreateEmptyTypedValue();
                PropertyValue emptyValue = new PropertyValueClass
                {
                    PropertyDef = propDef.ID,
                    TypedValue = emptyTypedValue,
                    Value = emptyTypedValue
                };
                return emptyValue;
            }
            // StringSplitOptions.None keeps empty entries: "A;;B" with separator ";" gives three
            // items, "A", "" and "B", and all of them are passed to the lookup helper.
            var collection = stringResult.Split(new[] { mapping.ItemsSeparator }, StringSplitOptions.None);
            var itemCollection = new List<string>(collection);
            // The branch follows the mapping's ResultType, not the property's data type; any
            // result type other than ObjectType or ValueList yields an empty typed value.
            switch (mapping.ResultType)
            {
                case MFilesPropertyType.ObjectType:

                    // Nullable mapping settings default to -1 here, and owner and parent items are
                    // fixed at -1.
                    TypedValueObject typedValueObject = new TypedValueObject
                    {
                        Items = itemCollection,
                        ItemFormat = mapping.ItemFormat,
                        Culture = mapping.Culture,
                        ResultType = mapping.ResultType,
                        VlResultType = mapping.VlResultType,
                        OlResultType = mapping.OlResultType,
                        ResultObjectType = mapping.ResultObjectType ?? -1,
                        ResultObjClass = mapping.ResultObjClass ?? -1,
                        ResultObjProperty = mapping.ResultObjProperty ?? -1,
                        CreateIfNotExist = mapping.CreateIfDoesNotExist,
                        SearchTimeout = mapping.SearchTimeout,
                        ItemsSeparator = mapping.ItemsSeparator,
                        OwnerItem = -1,
                        ParentItem = -1,
                    };

                    // Besides the settings object, the object lookup also receives the items,
                    // format, culture and separator as separate arguments.
                    typedValue = Helpers.CreateTypedValue.ObjectBasedLookup(
                        Vault,
                        typedValueObject,
                        propDef,
                        itemCollection,
                        typedValueObject.ItemFormat,
                        typedValueObject.Culture,
                        typedValueObject.ItemsSeparator);
                    break;
                case MFilesPropertyType.ValueList:
                    
                    TypedValueObject typedValueList = new TypedValueObject
                    {
                        Items = itemCollection,
                        ItemFormat = mapping.ItemFormat,
                        Culture = mapping.Culture,
                        ResultType = mapping.ResultType,
                        VlResultType = mapping.VlResultType,
                        OlResultType = mapping.OlResultType,
                        ResultObjectType = mapping.ResultObjectType ?? -1,
                        ResultObjClass = mapping.ResultObjClass ?? -1,
                        ResultObjProperty = mapping.ResultObjProperty ?? -1,
                        CreateIfNotExist = mapping.CreateIfDoesNotExist,
                        SearchTimeout = mapping.SearchTimeout,
                        ItemsSeparator = mapping.ItemsSeparator,
                        OwnerItem = -1,
                        ParentItem = -1,
                    };

                    // The value-list lookup receives only the item list beside the settings
                    // object.
                    typedValue = Helpers.CreateTypedValue.ValueListBasedLookup(
                        Vault,
                        typedValueList,
                        propDef,
                        itemCollection);

                    break;
                default:
                    typedValue = propDef.DataType.CreateEmptyTypedValue();
                    break;
            }
            PropertyValue propValue = new PropertyValueClass
            {
                PropertyDef = propDef.ID,
                TypedValue = typedValue,
                Value = typedValue
            };


            return propValue;
        }
        catch (Exception exception)
        {
            // Exceptions from the lookup helpers are wrapped as well, so callers see one exception
            // type per failing cell, with the original kept as the inner exception.
            throw new PropertyCreationException(mapping.TargetProperty, value, exception);
        }
    }

    /// <summary>
    /// Method for trying to write <see cref="DataTable"/> to MFiles vault based on instance <see cref="Excel2MFilesWriterConfiguration"/> mappings.
    /// </summary>
    /// <param name="data">The <see cref="DataTable"/> data to write.</param>
    /// <param name="errors">List of <see cref="Exception"/> errors that happened during conversion.</param>
    /// <returns>List of <see cref="PropertyValue"/> results from writing the data.</returns>
    public IEnumerable<PropertyValue> TryWriteData(DataTable data, out IEnumerable<Exception> errors, string dbSchema = null)
    {
        // With no mappings, errors is set to null rather than to an empty list, so callers must
        // check for null before enumerating it.
        if (Configuration?.Mappings == null)
        {
            errors = null;
            return Enumerable.Empty<PropertyValue>();
        }

        // Unlike WriteData, results are collected eagerly, so every cell is processed before this
        // method returns.
        List<Exception> errorList = new();
        List<PropertyValue> propertyList = new();

        foreach (var mapping in Configuration.Mappings)
        {
            if (mapping == null) continue;

            var columnRows = data.GetValuesOfColumn(mapping.DataTableColumn);
            if (columnRows == null) continue;

            foreach (var row in columnRows)
            {
                // Values are resolved the same way as in WriteData, with ItemFormat, Culture and
                // the lookup path for object and value-list result types.
                if (TryWriteSingleValue(row, mapping, out var property, out var error))
                {
                    // A failed cell adds nothing here, so the result can hold fewer values than
                    // there are rows, and a value's position no longer shows which row it came
                    // from.
                    propertyList.Add(property);
                }

                if (error != null)
                {
                    errorList.Add(error);
                }
            }
        }

        errors = errorList;
        return propertyList;
    }

    /// <summary>
    /// Runs the same dispatch as WriteData but catches every exception, including
    /// PropertyNotFoundException. It logs each one as a warning and returns it wrapped in a plain
    /// Exception that names the target property.
    /// </summary>
    private bool TryWriteSingleValue(object value, ColumnMapping mapping, out PropertyValue property, out Exception error)
    {
        try
        {
            property = mapping.ResultType switch
            {
                MFilesPropertyType.Text or MFilesPropertyType.MultiSelect => WriteSingleValue(value,
                    mapping.TargetProperty, mapping.ClassID,
                    mapping.CreateIfDoesNotExist,
                    mapping.ItemsSeparator, mapping.ItemFormat, mapping.Culture),
                _ => WriteLookupSingleValue(value, mapping)
            };
            error = null;
            return true;
        }
        catch (Exception exception)
        {
            Logger.Warn(exception, "Error writing property {Property}.", mapping.TargetProperty);

            property = null;
            error = new Exception($"Error writing property {mapping.TargetProperty}.", exception);
            return false;
        }
    }

    /// <summary>
    /// Builds a property value from one cell for text and multi-select mappings. Convert.ToString
    /// turns a null cell into an empty string, which then yields an empty typed value of the
    /// property's data type.
    /// </summary>
    private PropertyValue WriteSingleValue(object value, MFIdentifier targetProperty, int classID,
        bool createIfNotExists, string itemsSeparator,
        string itemFormat = null, string culture = null)
    {
        // Check valid data
        var propDef = Vault.TryGetPropertyDef(targetProperty);
        if (propDef == null)
        {
            // Thrown outside the try block, so it reaches callers unwrapped.
            throw new PropertyNotFoundException(targetProperty);
        }

        try
        {
            var strInput = Convert.ToString(value);
            // The input is split before the empty check; for an empty cell the split result goes
            // unused.
            var collection = strInput.Split(new[] { itemsSeparator }, StringSplitOptions.None);
            var itemCollection = new List<string>(collection);
            var typedValue = strInput == null || strInput == ""
                ? propDef.DataType.CreateEmptyTypedValue()
                : CreateTypedValue(propDef, itemCollection, classID, createIfNotExists, itemsSeparator, itemFormat,
                    culture);

            PropertyValue propValue = new PropertyValueClass
                { PropertyDef = propDef.ID, TypedValue = typedValue, Value = typedValue };

            return propValue;
        }
        catch (Exception exception)
        {
            throw new PropertyCreationException(targetProperty, value, exception);
        }
    }

    /// <summary>
    /// Picks the typed value by the property definition's data type. Text joins the items back with
    /// the separator, and a multi-select lookup takes all items. Each scalar type and the single
    /// lookup use only the first item, so "3;4" written to an integer property becomes 3.
    /// </summary>
    private TypedValue CreateTypedValue(PropertyDef propDef, IEnumerable<string> values, int classID,
        bool createIfNotExists, string separator, string itemFormat, string culture)
    {
         var itemCollection = values?.ToList();
         if (itemCollection == null || !itemCollection.Any())
             return propDef.DataType.CreateEmptyTypedValue();

         switch (propDef.DataType)
         {
             case MFDataType.MFDatatypeText:
             case MFDataType.MFDatatypeMultiLineText:
                 // Rejoining means "a;b" with separator ";" is stored unchanged as "a;b".
                 return TypedValueCreate.CreateTextTypedValue(propDef.DataType, string.Join(separator, itemCollection));

             case MFDataType.MFDatatypeBoolean:
                 // The first item is normalised to "True" or "False" before conversion, so
                 // unrecognised text becomes false.
                 var boolStringResult = ToBooleanText(itemCollection.FirstOrDefault());
                 return TypedValueCreate.CreateBooleanTypedValue(propDef.DataType, boolStringResult);

             case MFDataType.MFDatatypeFloating:
                 return TypedValueCreate.CreateFloatingTypedValue(propDef.DataType, itemCollection.FirstOrDefault(),
                     culture);

             case MFDataType.MFDatatypeInteger:
                 return TypedValueCreate.CreateIntegerTypedValue(propDef.DataType, itemCollection.FirstOrDefault(),
                     culture);

             case MFDataType.MFDatatypeInteger64:
                 return TypedValueCreate.CreateInteger64TypedValue(propDef.DataType, itemCollection.FirstOrDefault(),
                     culture);

             case MFDataType.MFDatatypeDate:
                 // Date, time and timestamp values are parsed with the mapping's culture and item
                 // format.
                 return TypedValueCreate.CreateDateTypedValue(propDef.DataType, itemCollection.FirstOrDefault(), culture,
                     itemFormat);

             case MFDataType.MFDatatypeTime:
                 return TypedValueCreate.CreateTimeTypedValue(propDef.DataType, itemCollection.FirstOrDefault(), culture,
                     itemFormat);

             case MFDataType.MFDatatypeTimestamp:
                 return TypedValueCreate.CreateTimestampTypeValue(propDef.DataType, itemCollection.FirstOrDefault(),
                     culture, itemFormat);

             case MFDataType.MFDatatypeLookup:
                 var lookupValue = itemCollection.FirstOrDefault(); // Get first item only
                 // Finds the item by name in the property's value list and, when createIfNotExists
                 // is set, may create it using the given class ID.
                 return TypedValueCreate.CreateLookupTypedValueByName(Vault, lookupValue, propDef.ValueList,
                     createIfNotExists, classID);

             case MFDataType.MFDatatypeMultiSelectLookup:
                 return TypedValueCreate.CreateMultiSelectLookupTypedValueByName(Vault, itemCollection,
                     propDef.ValueList, createIfNotExists, classID);

             // Data types without a case here are written as empty values instead of raising an
             // error.
             default:
                 return propDef.DataType.CreateEmptyTypedValue();
         }
    }

    /// <summary>
    /// Maps spreadsheet yes/no spellings onto "True" or "False". Matching ignores case, and
    /// anything unrecognised, including null and "y", becomes "False" instead of raising an
    /// error.
    /// </summary>
    private string ToBooleanText(string value)
    {
        // Case is normalised first: "YES" becomes "Yes" and maps to "True", and "nE" becomes "Ne"
        // and maps to "False". Null and empty strings pass through unchanged and fall to the
        // default.
        return (string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1).ToLowerInvariant()) switch
        {
            "True" or "true" => "True",
            "False" or "false" => "False",
            "Yes" or "Da" => "True",
            "No" or "Ne" => "False",
            "1" => "True",
            "0" => "False",
            _ => "False"
        };
    }
}
