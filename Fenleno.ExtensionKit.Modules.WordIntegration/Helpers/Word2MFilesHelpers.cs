/*
 * Turns content read from Word documents into M-Files property values by building a one-entry
 * conversion configuration per mapping and passing it to a Word2MFilesWriter bound to the source
 * object's vault. MapValuesToProperties works on Word data that has already been read. It sends
 * each configured mapping to the cell, header or source-name converter, and returns the cell
 * values keyed by target property, with the header and source-name values in separate lists.
 * Word2MFilesProperties reads the file itself with a WordMFilesReader chosen by lookup type, joins
 * range data into one delimited string per item, and maps everything to the action's single
 * property. The only state shared between calls is the logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MFiles.VAF.Configuration;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Core.Common;
using Fenleno.WordIntegration.Core.Common.Extensions;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.MFiles;
using Fenleno.WordIntegration.MFiles.Common;
using Fenleno.WordIntegration.MFiles.Common.Extensions;
using Fenleno.WordIntegration.MFiles.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Word;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;
using Fenleno.ExtensionKit.Modules.WordIntegration.Exceptions;
using ValueListLookupResultType = Fenleno.WordIntegration.Core.Common.ValueListLookupResultType;
using ObjectLookupResultTypeExt = Fenleno.WordIntegration.Core.Common.ObjectLookupResultTypeExt;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Helpers;

/// <summary>
/// Stateless helpers: every method builds its own reader, configurations and writers, so calls do
/// not affect each other.
/// </summary>
public static class Word2MFilesHelpers
{

    /// <summary>
    /// Shared class logger, used for the configuration warnings raised while mapping.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Map all the values to the properties they are mapped to
    /// </summary>
    /// <param name="source">Source object</param>
    /// <param name="action">Action</param>
    /// <param name="actionName">Action name</param>
    /// <param name="data">Word data</param>
    /// <param name="headerValues">Header values</param>
    /// <returns>Dictionary of all property values (key = property identifier, value = list of values</returns>
    public static Dictionary<MFIdentifier, List<PropertyValue>> MapValuesToProperties(
        ObjVerEx source,
        Word2MFilesAction action,
        string actionName,
        WordData data,
        out List<PropertyValue> headerValues,
        out List<PropertyValue> sourceNameValues)
    {
        // Only FromData mappings land in this dictionary; header and source-name values go to the
        // out lists instead.
        var result = new Dictionary<MFIdentifier, List<PropertyValue>>();

        // Both out lists are created before the early return, so callers always get empty lists
        // rather than null when no mappings are configured.
        headerValues = new List<PropertyValue>();
        sourceNameValues = new();

        // With no mappings configured, the result is an empty dictionary plus two empty lists, and
        // only a warning is logged.
        if (action.WordMappingsConfig == null)
        {
            _logger.Warn("Word mappings are not set for action {ActionName}.", action.Name);
            return result;
        }

        // Mappings are handled in configuration order, and that order decides which mapping wins
        // when two target the same property.
        foreach (var item in action.WordMappingsConfig)
        {
            switch (item.WordMappingSource)
            {
                case WordMappingSource.FromData:
                    // The conversion runs before the duplicate check, so the values of a duplicate
                    // mapping are computed and then thrown away.
                    var values = AddPropertiesFromData(source, action, item, data);
                    // The first mapping to a property keeps its values; later ones only log a
                    // warning. For example, two mappings to property 1050 keep the first list.
                    if (result.ContainsKey(item.Property))
                        _logger.Warn("Property {PropertyAlias} is already used in previous mappings. Only the first value set will be used.", item.Property?.Alias);
                    else
                        result.Add(item.Property, values);
                    break;

                case WordMappingSource.FromHeader:
                    // A header value exists only for a Range action that reads cells and takes
                    // column names from the first row; if any of the three conditions fails, the
                    // mapping is skipped with a warning.
                    if (action.ActionType != ActionType.Range || action.LookupType != WordLookupType.Cell || !action.ColumnNamesInFirstRow)
                        _logger.Warn("Cannot get header value for action {ActionName}. Either data source is not a table or headers are not extracted from first row/column.", actionName);
                    else
                        headerValues.AddRange(AddPropertiesFromHeader(source, item, data));
                    break;
                    
                case WordMappingSource.FromSourceName:
                    // Source-name values are appended with no duplicate check, so several mappings
                    // may add values for the same property.
                    sourceNameValues.AddRange(AddPropertiesFromSourceName(source, item, data));
                    break;

                default:
                    // An unknown mapping source aborts the whole call, and everything mapped so
                    // far is lost with it.
                    throw new WordActionException($"Invalid mapping source '{action.LookupType}'.");
            }
        }

        return result;
    }

    /// <summary>
    /// Word to M-Files data mapping
    /// </summary>
    /// <param name="source">Source object</param>
    /// <param name="file">Document file</param>
    /// <param name="action">Action</param>
    /// <returns>List of property values mapped to source object</returns>
    public static List<PropertyValue> Word2MFilesProperties(ObjVerEx source, ObjectFile file, Word2MFilesAction action)
    {
        // If any argument is null, the method returns an empty list without opening the file.
        if (action == null || source == null || file == null)
            return new List<PropertyValue>();

        var reader = new WordMFilesReader(source);

        // The lookup type of the action selects which reader method supplies the data.
        var data = GetWordDataFromFile(file, action, reader);

        List<PropertyValue> propertyValues = new List<PropertyValue>();

        // The read items are processed in reverse order, so values from the last item come first
        // in the returned list.
        foreach (var item in data.Reverse())
        {
            if (action.ActionType == ActionType.Range)
            {
                // A range item is flattened before conversion. Element 0 of every cell is
                // appended, followed by the delimiter, row by row and then column by column. For
                // example, cells a, b / c, d with delimiter ";" give "a;b;c;d;".
                StringBuilder sb = new StringBuilder();
                dynamic[,] dataArray = item.Data;
                for (int i = dataArray.GetLowerBound(0); i <= dataArray.GetUpperBound(0); i++)
                    for (int j = dataArray.GetLowerBound(1); j <= dataArray.GetUpperBound(1); j++)
                        sb.Append(dataArray[i, j][0] + action.Delimiter);

                // The item's contents are replaced by that single string, so the mapping below
                // reads it as the first cell.
                item.Clear();
                item.Add(sb);
            }

            // The mapping always points at column 1, row 1 of the item and targets the action's
            // own property. When unset, CreateIfNotExists becomes false and Delimiter becomes ";".
            var conversions = new List<TableMapping>
            {
                new TableMapping(
                    dataTableColumn: 1,
                    dataTableRow: 1,
                    targetProperty: action.Property,
                    resultType: TypeConverter.Convert(action.ValueType),
                    classId: action.ObjectClass == null ? -1 : action.ObjectClass.ID,
                    createIfDoesNotExist: action.CreateIfNotExists ?? false,
                    itemsSeparator: action.Delimiter ?? ";",
                    simpleConfiguration: true,
                    itemFormat: "",
                    culture: "",
                    vlResultType: ValueListLookupResultType.ValueAlias,
                    olResultType: ObjectLookupResultTypeExt.MFilesObject,
                    resultObjectType: null,
                    resultObjClass: null,
                    resultObjProperty: null,
                    60)
            };

            var wordWriterConfig = new Word2MFilesWriterConfiguration(conversions);

            // A new writer is created for each item, with a configuration holding only this one
            // mapping.
            var wordWriter = new Word2MFilesWriter(source.Vault, wordWriterConfig);
            // A null result from the writer is skipped, so that item adds nothing.
            var propVals = wordWriter.WriteData(item)?.ToList();
            if (propVals != null)
                propertyValues.AddRange(propVals);
        }

        return propertyValues;
    }

    /// <summary>
    /// Picks the reader call for the lookup type; every branch reads the file through its
    /// file-system name and filters elements with the matching wildcard list from the action.
    /// </summary>
    private static IEnumerable<WordData> GetWordDataFromFile(ObjectFile file, Word2MFilesAction action, WordMFilesReader reader)
    {
        switch (action.LookupType)
        {
            case WordLookupType.Textbox:
                return reader.ReadTextbox(file.GetNameForFileSystem(), action.TextboxesWildcards);

            case WordLookupType.Bookmark:
                return reader.ReadBookmark(file.GetNameForFileSystem(), action.BookmarksWildcards);

            case WordLookupType.Cell:
                // For cells, the action's row and column pair is passed twice, together with the
                // header, orientation and increment settings.
                return reader.ReadCellsRange(file.GetNameForFileSystem(), action.TablesWildcards,
                    action.Row, action.Column, action.Row, action.Column,
                    action.ColumnNamesInFirstRow, action.IsVertical, action.Increment);

            default:
                // A lookup type without a branch here throws instead of returning empty data.
                throw new WordActionException($"Invalid word lookup type '{action.LookupType}'.");
        }
    }

    /// <summary>
    /// Converts one cell mapping into property values; only its row and column placement depends on
    /// the orientation of the action.
    /// </summary>
    private static List<PropertyValue> AddPropertiesFromData(
        ObjVerEx source,
        Word2MFilesAction action,
        Word2MFMapping item,
        WordData data)
    {
        Word2MFilesWriterConfiguration conversionConfiguration;

        // In vertical mode WordColumn and WordRow are used as configured; in horizontal mode the
        // two are swapped below.
        if (action.IsVertical)
        {
            var conversions = new List<TableMapping>
            {
                new TableMapping(
                    dataTableColumn: item.WordColumn,
                    dataTableRow: item.WordRow,
                    targetProperty: item.Property,
                    resultType: TypeConverter.Convert(item.MappingValueType),
                    classId: item.MappingObjectClass == null ? -1 : item.MappingObjectClass.ID,
                    createIfDoesNotExist: item.MappingCreateIfNotExists,
                    itemsSeparator: item.MappingDelimiter ?? ";",
                    simpleConfiguration: false,
                    itemFormat: item.ResultFormat ?? "",
                    culture: item.ValueCulture ?? "",
                    vlResultType: TypeConverter.Convert(item.MapValueListLookupBy),
                    olResultType: TypeConverter.Convert(item.MapObjectLookupBy),
                    resultObjectType: item.MappingObjectType == null ? -1 : item.MappingObjectType.ID,
                    resultObjClass: item.MappingObjectClass ?? -1,
                    resultObjProperty: item.ResultObjectProperty == null ? -1 : item.ResultObjectProperty.ID,
                    item.SearchTimeout)
            };

            conversionConfiguration = new Word2MFilesWriterConfiguration(conversions);
        }
        else
        {
            var conversions = new List<TableMapping>
            {
                new TableMapping(
                    dataTableColumn: item.WordRow,
                    dataTableRow: item.WordColumn,
                    targetProperty: item.Property,
                    resultType: TypeConverter.Convert(item.MappingValueType),
                    classId: item.MappingObjectClass == null ? -1 : item.MappingObjectClass.ID,
                    createIfDoesNotExist: item.MappingCreateIfNotExists,
                    itemsSeparator: item.MappingDelimiter ?? ";",
                    simpleConfiguration: false,
                    itemFormat: item.ResultFormat ?? "",
                    culture: item.ValueCulture ?? "",
                    vlResultType: TypeConverter.Convert(item.MapValueListLookupBy),
                    olResultType: TypeConverter.Convert(item.MapObjectLookupBy),
                    resultObjectType: item.MappingObjectType == null ? -1 : item.MappingObjectType.ID,
                    resultObjClass: item.MappingObjectClass ?? -1,
                    resultObjProperty: item.ResultObjectProperty == null ? -1 : item.ResultObjectProperty.ID,
                    item.SearchTimeout)
            };

            conversionConfiguration = new Word2MFilesWriterConfiguration(conversions);
        }

        // The writer runs against the vault of the source object, so any lookups or object
        // creation it does use that vault.
        var wordWriter = new Word2MFilesWriter(source.Vault, conversionConfiguration);

        // Unlike Word2MFilesProperties, the result of WriteData is not checked for null before
        // ToList.
        return wordWriter.WriteData(data).ToList();
    }

    /// <summary>
    /// Converts one header mapping; HeaderIndex chooses the header entry, and the caller has
    /// already checked that the data comes from a table with a header row.
    /// </summary>
    private static List<PropertyValue> AddPropertiesFromHeader(ObjVerEx source,
        Word2MFMapping item,
        WordData data)
    {
        // Apart from HeaderIndex replacing the row and column, these conversion settings match the
        // cell mapping, including the ";" default separator and -1 for unset IDs.
        var conversions = new List<HeaderMapping>
        {
            new HeaderMapping(
                headerIndex: item.HeaderIndex,
                targetProperty: item.Property,
                resultType: TypeConverter.Convert(item.MappingValueType),
                classId: item.MappingObjectClass == null ? -1 : item.MappingObjectClass.ID,
                createIfDoesNotExist: item.MappingCreateIfNotExists,
                itemsSeparator: item.MappingDelimiter ?? ";",
                simpleConfiguration: false,
                itemFormat: item.ResultFormat ?? "",
                culture: item.ValueCulture ?? "",
                vlResultType: TypeConverter.Convert(item.MapValueListLookupBy),
                olResultType: TypeConverter.Convert(item.MapObjectLookupBy),
                resultObjectType: item.MappingObjectType == null ? -1 : item.MappingObjectType.ID,
                resultObjClass: item.MappingObjectClass ?? -1,
                resultObjProperty: item.ResultObjectProperty == null ? -1 : item.ResultObjectProperty.ID,
                item.SearchTimeout)
        };

        Word2MFilesWriterConfiguration conversionConfiguration = new Word2MFilesWriterConfiguration(conversions);
        var wordWriter = new Word2MFilesWriter(source.Vault, conversionConfiguration);

        // The full data set is passed in, and the single header mapping picks out its own value.
        return wordWriter.WriteData(data).ToList();
    }
    
    /// <summary>
    /// Converts one mapping whose value comes from the source name of the data, so it needs no row,
    /// column or header position.
    /// </summary>
    private static List<PropertyValue> AddPropertiesFromSourceName(ObjVerEx source,
        Word2MFMapping item,
        WordData data)
    {
        // The settings match the other per-mapping converters, so a change to one mapping type's
        // defaults has to be repeated in the others to keep them consistent.
        var conversions = new List<SourceNameMapping>
        {
            new SourceNameMapping(
                targetProperty: item.Property,
                resultType: TypeConverter.Convert(item.MappingValueType),
                classId: item.MappingObjectClass == null ? -1 : item.MappingObjectClass.ID,
                createIfDoesNotExist: item.MappingCreateIfNotExists,
                itemsSeparator: item.MappingDelimiter ?? ";",
                simpleConfiguration: false,
                itemFormat: item.ResultFormat ?? "",
                culture: item.ValueCulture ?? "",
                vlResultType: TypeConverter.Convert(item.MapValueListLookupBy),
                olResultType: TypeConverter.Convert(item.MapObjectLookupBy),
                resultObjectType: item.MappingObjectType == null ? -1 : item.MappingObjectType.ID,
                resultObjClass: item.MappingObjectClass ?? -1,
                resultObjProperty: item.ResultObjectProperty == null ? -1 : item.ResultObjectProperty.ID,
                item.SearchTimeout)
        };

        Word2MFilesWriterConfiguration conversionConfiguration = new Word2MFilesWriterConfiguration(conversions);
        var wordWriter = new Word2MFilesWriter(source.Vault, conversionConfiguration);

        // Values come back as a list, which the caller appends to sourceNameValues.
        return wordWriter.WriteData(data).ToList();
    }
}
