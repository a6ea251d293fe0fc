/*
 * Turns values from a DataTable into M-Files property values, driven by the row mappings in the
 * configuration. Each mapping picks one table row through GetValuesOfRow, and every value on that
 * row becomes a PropertyValue for the mapping's target property. Plain value results go through
 * WriteSingleValue, which splits the cell text on the mapping's separator and converts it by the
 * property's data type in CreateTypedValue. Other result types go through WriteLookupSingleValue,
 * which hands the split items to the lookup builders. WriteData yields lazily and lets exceptions
 * escape, while TryWriteData builds its results eagerly and gathers per-value failures instead.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fenleno.ExcelIntegration.MFiles.Configuration;
using Fenleno.ExcelIntegration.MFiles.Exceptions;
using Fenleno.ExcelIntegration.MFiles.Helpers;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Core.Common;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExcelIntegration.MFiles
{
    public class Excel2MFilesHorizontalWriter : IExcelWriter<MFilesAPI.PropertyValue>
    {
        /// <summary>
        /// Used only by TryWriteSingleValue, to log each value that fails before its exception is
        /// collected.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public Vault Vault { get; }
        public Excel2MFilesHorizontalWriterConfiguration Configuration { get; }

        public Excel2MFilesHorizontalWriter(Vault vault, Excel2MFilesHorizontalWriterConfiguration configuration)
        {
            Vault = vault;
            Configuration = configuration;
        }

        /// <summary>
        /// Writes data to the specified MFiles objects based on the mapping.
        /// </summary>
        public IEnumerable<MFilesAPI.PropertyValue> WriteData(DataTable data, string dbSchema = null)
        {
            // Process each mapping individually.
            if (Configuration?.Mappings == null)
            {
                // Because this is an iterator, this check and all the work below run only when the
                // caller enumerates the result, not when WriteData is called.
                yield break;
            }

            foreach (var mapping in Configuration.Mappings)
            {
                if (mapping == null)
                    continue;

                // A mapping whose row lookup returns null is skipped without any error.
                var rowColumns = data.GetValuesOfRow(mapping.DataTableRow);
                if (rowColumns == null)
                {
                    continue;
                }

                // Plain property values are written directly; lookup result types need the lookup to be constructed.
                foreach (var column in rowColumns)
                {
                    // The result type is checked for each value, so every value on the row takes
                    // the same branch.
                    if (mapping.ResultType == MFilesPropertyType.MFilesPropertyTypeValue || mapping.ResultType == MFilesPropertyType.MFilesPropertyTypeNone)
                    {
                        // Write the normal property value.
                        MFilesAPI.PropertyValue createdPropertyValue = WriteSingleValue(column, mapping.TargetProperty,
                            mapping.ClassID, mapping.CreateIfDoesNotExist, mapping.ItemsSeparator, mapping.ItemFormat, mapping.Culture);
                        // Each value on the row yields its own PropertyValue for the same target
                        // property, so a row with three values produces three property values for
                        // one property.
                        yield return createdPropertyValue;
                    }
                    else
                    {
                        MFilesAPI.PropertyValue createdPropertyValue = WriteLookupSingleValue(column, mapping);
                        yield return createdPropertyValue;
                    }
                }
            }
        }

        /// <summary>
        /// Writes an object or value list based lookup property value based on the provided value and mapping.
        /// The value (assumed to be a string or convertible to a string) is split by the items separator.
        /// The CreateIfDoesNotExist property determines whether new objects are created on failed lookups.
        /// </summary>
        private MFilesAPI.PropertyValue WriteLookupSingleValue(object value, RowMapping mapping)
        {
            // Retrieve the target property definition.
            var propDef = Vault.TryGetPropertyDef(mapping.TargetProperty);
            if (propDef == null)
            {
                // Thrown before the try block, so a missing property definition reaches the caller
                // as PropertyNotFoundException rather than being wrapped in
                // PropertyCreationException.
                throw new PropertyNotFoundException(mapping.TargetProperty);
            }

            // Ensure the result object type is set (or defaulted).
            mapping.ResultObjectType.ID = (mapping.ResultObjectType.ID == -1 && propDef.BasedOnValueList)
                ? propDef.ValueList : mapping.ResultObjectType.ID;

            // The assignment above writes into the shared mapping, so a defaulted ID stays on the
            // configuration for later calls. For example, an ID of -1 on a property based on value
            // list 101 becomes 101, while any ID other than -1 is kept. Any failure inside this
            // try block is wrapped with the target property and the raw value.
            try
            {
                string valueAsString = Convert.ToString(value);

                // Convert.ToString turns null and DBNull into an empty string, so blank cells end
                // up here and clear the property instead of reaching a lookup.
                if (string.IsNullOrEmpty(valueAsString))
                {
                    TypedValue emptyValue = propDef.DataType.CreateEmptyTypedValue();
                    return new PropertyValueClass
                    {
                        PropertyDef = propDef.ID,
                        TypedValue = emptyValue,
                        Value = emptyValue
                    };
                }

                // Split on each row splitter
                string[] valuesOnRow = valueAsString.Split(new string[] { mapping.ItemsSeparator }, StringSplitOptions.None);

                // Create a list of the (now split) values
                List<string> values = new List<string>(valuesOnRow);

                // Create the new PropertyValue using the property definition and converted values.
                TypedValue typedValue = new TypedValueClass();

                switch (mapping.ResultType)
                {
                    // Object-based lookup gets the split items along with the mapping's class,
                    // property, timeout and create settings that decide how each item is searched
                    // for or created.
                    case MFilesPropertyType.MFilesPropertyTypeObjectId:
                        var typedValueObject = new TypedValueObject
                        {
                            Items = values,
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
                        typedValue = Helpers.CreateTypedValue.ObjectBasedLookup(Vault, typedValueObject, propDef, values, typedValueObject.ItemFormat, typedValueObject.Culture, typedValueObject.ItemsSeparator);
                    break;

                    // Value-list lookup receives the same settings, but the separator, item format
                    // and culture are not passed to the builder as separate arguments.
                    case MFilesPropertyType.MFilesPropertyTypeValueListId:
                    var voList = new TypedValueObject
                    {
                        Items = values,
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
                        typedValue = Helpers.CreateTypedValue.ValueListBasedLookup(Vault, voList, propDef, values);
                        break;

                    // Any result type other than object or value-list ID produces an empty value
                    // for the property, with no exception.
                    default:
                        // For any unrecognized mapping type return an empty value.
                        typedValue = propDef.DataType.CreateEmptyTypedValue();
                        break;
                }

                // The same typed value goes into both TypedValue and Value.
                var propertyValue = new PropertyValueClass
                {
                    PropertyDef = propDef.ID,
                    TypedValue = typedValue,
                    Value = typedValue
                };

                return propertyValue;
            }
            catch (Exception ex)
            {
                throw new PropertyCreationException(mapping.TargetProperty, value, ex);
            }
        }

        /// <summary>
        /// Tries to write the data to the specified MFiles objects based on the mapping.
        /// </summary>
        public IEnumerable<PropertyValue> TryWriteData(DataTable data, out IEnumerable<Exception> errors, string dbSchema = null)
        {
            // With no mappings, errors is null rather than empty, so callers must check for null
            // before enumerating it.
            if (Configuration?.Mappings == null)
            {
                errors = null;
                return Enumerable.Empty<PropertyValue>();
            }

            // Unlike WriteData, results are gathered into lists here, so all mappings are
            // processed before the method returns.
            var errorList = new List<Exception>();
            var propertyValues = new List<PropertyValue>();

            foreach (var mapping in Configuration.Mappings)
            {
                if (mapping == null)
                    continue;

                var rowColumns = data.GetValuesOfRow(mapping.DataTableRow);
                if (rowColumns == null)
                {
                    continue;
                }

                foreach (var column in rowColumns)
                {
                    // Values are resolved the same way as in WriteData, with ItemFormat, Culture
                    // and the lookup builder for object and value-list result types.
                    if (TryWriteSingleValue(column, mapping, out var property, out var error))
                    {
                        // A failed value adds nothing here, so the result can hold fewer property
                        // values than there were cells.
                        propertyValues.Add(property);
                    }
                    // TryWriteSingleValue sets exactly one of property and error, so each value
                    // adds to exactly one of the two lists.
                    if (error != null)
                    {
                        errorList.Add(error);
                    }
                }
            }

            errors = errorList;
            return propertyValues;
        }

        /// <summary>
        /// Attempts to write a single value to the specified MFiles object.
        /// </summary>
        private bool TryWriteSingleValue(object value, RowMapping mapping, out PropertyValue property, out Exception error)
        {
            // Both a missing property definition and a conversion failure end up in the catch
            // block below.
            try
            {
                property = mapping.ResultType == MFilesPropertyType.MFilesPropertyTypeValue || mapping.ResultType == MFilesPropertyType.MFilesPropertyTypeNone
                    ? WriteSingleValue(value, mapping.TargetProperty, mapping.ClassID, mapping.CreateIfDoesNotExist, mapping.ItemsSeparator, mapping.ItemFormat, mapping.Culture)
                    : WriteLookupSingleValue(value, mapping);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                // The original exception is logged at warning level and kept as the inner
                // exception of the returned error.
                Logger.Warn(ex, "Error writing property {Property}.", mapping.TargetProperty);
                property = null;
                error = new Exception($"Error writing property {mapping.TargetProperty}.", ex);
                return false;
            }
        }

        /// <summary>
        /// Converts one cell value into a property value for non-lookup result types. The property
        /// definition is read from the vault on every call.
        /// </summary>
        private MFilesAPI.PropertyValue WriteSingleValue(object value, MFIdentifier targetProperty, int classID, bool createIfNotExists, string itemsSeparator, string itemFormat = null, string culture = null)
        {
            var propertyDef = Vault.TryGetPropertyDef(targetProperty);
            if (propertyDef == null)
            {
                // Raised outside the try block, so it is not wrapped in PropertyCreationException.
                throw new PropertyNotFoundException(targetProperty);
            }

            try
            {
                // Null and DBNull become an empty string here. Splitting that still gives one
                // empty item, which is why the emptiness check below tests the string and not the
                // list.
                string valueAsString = Convert.ToString(value);

                // Split on each row splitter
                string[] valuesOnRow = valueAsString.Split(new string[] { itemsSeparator }, StringSplitOptions.None);

                // Create a list of the (now split) values
                List<string> values = new List<string>(valuesOnRow);

                // Create the new PropertyValue using the property definition and converted values.
                TypedValue typedValue = !string.IsNullOrEmpty(valueAsString)
                    ? (TypedValue)CreateTypedValue(propertyDef, values, classID, createIfNotExists, itemsSeparator, itemFormat, culture)
                    : propertyDef.DataType.CreateEmptyTypedValue();

                // The typed value is set both as TypedValue and as Value.
                var propertyValue = new PropertyValueClass
                {
                    PropertyDef = propertyDef.ID,
                    TypedValue = typedValue,
                    Value = typedValue
                };

                return propertyValue;
            }
            catch (Exception ex)
            {
                throw new PropertyCreationException(targetProperty, value, ex);
            }
        }

        /// <summary>
        /// Chooses a conversion by the property's data type. Text keeps all items, multi-select
        /// lookup uses all items, and every other type reads only the first item.
        /// </summary>
        private TypedValue CreateTypedValue(PropertyDef propDef, IEnumerable<string> values, int classID, bool createIfNotExists, string separator, string itemFormat, string culture)
        {
            var valuesList = values?.ToList();
            // A null or empty list, or an unknown data type, gives an empty typed value instead of
            // an error.
            if (valuesList == null || !valuesList.Any())
            {
                return propDef.DataType.CreateEmptyTypedValue();
            }

            switch (propDef.DataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // Joining with the same separator rebuilds the text, so with separator ";" the
                    // text "a;b" is split into a and b and written back as "a;b".
                    return propDef.DataType.CreateTextTypedValue(string.Join(separator, valuesList));

                case MFDataType.MFDatatypeBoolean:
                    // Only the first item counts, so with separator ";" the text "yes;no" writes
                    // True.
                    string boolStringResult = ToBooleanText(valuesList.FirstOrDefault());
                    return propDef.DataType.CreateBooleanTypedValue(boolStringResult);

                case MFDataType.MFDatatypeFloating:
                    // As with integers and dates, the later items are dropped, so "3,5;7" with
                    // separator ";" converts only "3,5" in the mapping's culture.
                    return propDef.DataType.CreateFloatingTypedValue(valuesList.FirstOrDefault(), culture);

                case MFDataType.MFDatatypeInteger:
                    return propDef.DataType.CreateIntegerTypedValue(valuesList.FirstOrDefault(), culture);

                case MFDataType.MFDatatypeInteger64:
                    return propDef.DataType.CreateInteger64TypedValue(valuesList.FirstOrDefault(), culture);

                case MFDataType.MFDatatypeDate:
                    // Dates, times and timestamps also get the mapping's item format, which
                    // numbers do not.
                    return propDef.DataType.CreateDateTypedValue(valuesList.FirstOrDefault(), culture, itemFormat);

                case MFDataType.MFDatatypeTime:
                    return propDef.DataType.CreateTimeTypedValue(valuesList.FirstOrDefault(), culture, itemFormat);

                case MFDataType.MFDatatypeTimestamp:
                    return propDef.DataType.CreateTimestampTypeValue(valuesList.FirstOrDefault(), culture, itemFormat);

                case MFDataType.MFDatatypeLookup:
                    // Only the first item is looked up by name in the property's value list, and
                    // classID and the create flag apply when no match is found.
                    return Vault.CreateLookupTypedValueByName(valuesList.FirstOrDefault(), propDef.ValueList, createIfNotExists, classID);

                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Every split item is looked up, so "A;B" selects two entries.
                    return Vault.CreateMultiSelectLookupTypedValueByName(valuesList, propDef.ValueList, createIfNotExists, classID);

                default:
                    return propDef.DataType.CreateEmptyTypedValue();
            }
        }

        /// <summary>
        /// Checks the value and returns a string representation of a boolean value
        /// </summary>
        private string ToBooleanText(string value)
        {
            // The text is normalised to an upper-case first letter and lower-case rest before
            // matching, so "YES" becomes "Yes" and "dA" becomes "Da". Null and empty text are
            // passed through unchanged and fall to the default.
            switch (string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1).ToLowerInvariant())
            {
                case "true":
                // Matching ignores case, but "Y" or padded text fall through to the default and
                // become False, so any unrecognised cell silently writes False instead of failing.
                case "True":
                    {
                        return "True";
                    }

                case "false":
                case "False":
                    {
                        return "False";
                    }

                // Each accepted word maps to fixed text that the boolean value builder receives.
                case "No":
                    {
                        return "False";
                    }

                case "Da":
                    {
                        return "True";
                    }

                case "Ne":
                    {
                        return "False";
                    }

                case "Yes":
                    {
                        return "True";
                    }

                case "0":
                    {
                        return "False";
                    }

                case "1":
                    {
                        return "True";
                    }

                // Anything not listed, including empty text, is returned as "False".
                default:
                    {
                        return "False";
                    }
            }
        }
    }
}
