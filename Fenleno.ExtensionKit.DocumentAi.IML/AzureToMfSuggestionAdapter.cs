/*
 * Converts one AI suggestion into vault metadata suggestions, choosing the suggestion class and
 * value type from the target property's data type. The base adapter supplies the AI-side types.
 * ConvertSuggestion reads the value through GetTypedValue, using the CLR type that fits each data
 * type, and passes the name and confidence through unchanged. The result is a one-element list for
 * each supported type, an empty sequence for an uninitialized type, and null when the suggestion
 * has no name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.Extensibility.IntelligenceServices;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using Fenleno.DocumentAi;
using Fenleno.DocumentAi.Azure;

namespace Fenleno.ExtensionKit.DocumentAi.IML;

/// <summary>
/// Adapter to convert AiSuggestion to MetadataSuggestion.
/// </summary>
public class AzureToMfSuggestionAdapter : AzureSuggestionAdapter<MFDataType, MetadataSuggestion>
{
    /// <summary>
    /// Method to convert AiSuggestion to MetadataSuggestion.
    /// </summary>
    /// <param name="aiSuggestion">Suggestion provided by the Ai Service.</param>
    /// <param name="dataType">Type of the suggested value.</param>
    /// <param name="overrideSuggestionName">Limit type mishmash by defining custom type to property mappings.</param>
    /// <returns>Enumerable of metadata suggestions which all fit the mf_datatype.</returns>
    /// <result>May return empty enumerable when type is mfunitialized.</result>
    /// <exception cref="ArgumentOutOfRangeException">Input type is not suppported.</exception>
    public override IEnumerable<MetadataSuggestion> ConvertSuggestion(AiSuggestion aiSuggestion, MFDataType dataType, string overrideSuggestionName = "")
    {
        // A non-empty override name replaces the suggestion's own name in the output, so one AI
        // field can feed a differently named property.
        var suggestionName = string.IsNullOrEmpty(overrideSuggestionName) ? aiSuggestion.SuggestionName : overrideSuggestionName;
        // Only the suggestion's own name is checked here. When it is empty the method returns null
        // rather than an empty sequence, so callers must handle both.
        if (string.IsNullOrEmpty(aiSuggestion.SuggestionName))
        {
            return null;
        }

        switch (dataType)
        {
            case MFDataType.MFDatatypeUninitialized:
                return Enumerable.Empty<MetadataSuggestion>();
            case MFDataType.MFDatatypeText:
            // Lookup and multi-select lookup targets receive the value as text, the same as plain
            // and multi-line text.
            case MFDataType.MFDatatypeLookup:
            case MFDataType.MFDatatypeMultiSelectLookup:
            case MFDataType.MFDatatypeMultiLineText:
                return new List<TextValueMetadataSuggestion>
                {
                    new(suggestionName, aiSuggestion.GetTypedValue<string>(), aiSuggestion.Confidence)
                };
            case MFDataType.MFDatatypeInteger:
            // Both integer widths are read through GetTypedValue<int>.
            case MFDataType.MFDatatypeInteger64:
                return new List<IntValueMetadataSuggestion>
                {
                    new(suggestionName, aiSuggestion.GetTypedValue<int>(), aiSuggestion.Confidence)
                };
            case MFDataType.MFDatatypeFloating:
                return new List<DoubleValueMetadataSuggestion>
                {
                    new(suggestionName, aiSuggestion.GetTypedValue<double>(), aiSuggestion.Confidence)
                };
            case MFDataType.MFDatatypeDate:
                // Only the date part is kept. The year, month and day are split out and each is
                // cast to ushort for the date suggestion.
                var dateValue = aiSuggestion.GetTypedValue<DateTime>();
                return new List<DateValueMetadataSuggestion>
                {
                    new(suggestionName, (ushort)dateValue.Year, (ushort)dateValue.Month, (ushort)dateValue.Day, aiSuggestion.Confidence)
                };
            case MFDataType.MFDatatypeTime:
                // Only the clock part is kept. For example, a value at 14:05:30 becomes hour 14,
                // minute 5 and second 30, and its date is dropped.
                var timeValue = aiSuggestion.GetTypedValue<DateTime>();
                return new List<TimeValueMetadataSuggestion>
                {
                    new(suggestionName, (ushort)timeValue.Hour, (ushort)timeValue.Minute, (ushort)timeValue.Second, aiSuggestion.Confidence)
                };
            case MFDataType.MFDatatypeTimestamp:
                // Timestamps keep the whole DateTime value.
                return new List<DateTimeValueMetadataSuggestion>
                {
                    new DateTimeValueMetadataSuggestion(suggestionName, aiSuggestion.GetTypedValue<DateTime>(), aiSuggestion.Confidence)
                };
            case MFDataType.MFDatatypeBoolean:
                return new List<BooleanValueMetadataSuggestion>
                {
                    new(suggestionName, aiSuggestion.GetTypedValue<bool>(), aiSuggestion.Confidence)

                };
            default:
                // Any data type not listed above raises ArgumentOutOfRangeException carrying the
                // dataType value.
                throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
        }
    }
}
