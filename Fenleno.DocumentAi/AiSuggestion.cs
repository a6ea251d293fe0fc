/*
 * Holds one AI result: the raw value, the assembly-qualified name of its static type, a string
 * form, a confidence, a name and an optional file extension. GetTypedValue converts the raw value
 * to a requested type by trying conversions in a fixed order: direct type match, name-matched SDK
 * types read by reflection, date/offset swaps, numeric changes, IConvertible parsing, then the
 * string form. SanitizeLabel removes marker tokens from labels.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Fenleno.DocumentAi;

/// <summary>
/// Represents a suggestion from an AI service, including its value, type, and confidence.
/// </summary>
public partial class AiSuggestion
{
    public object? Value { get; set; }
    public string? ValueTypeName { get; set; }
    public string? StringValue { get; set; }
    public double Confidence { get; set; }
    public string? SuggestionName { get; set; }
    public string? FileExtension { get; set; }

    protected AiSuggestion() { }

    /// <summary>
    /// Attempts to cast the stored value to the specified type.
    /// </summary>
    /// <typeparam name="T">The type to cast to.</typeparam>
    /// <returns>The cast value.</returns>
    /// <exception cref="InvalidCastException">Thrown if the cast is invalid.</exception>
    public T? GetTypedValue<T>()
    {
        // A null value gives default(T), e.g. 0 for int, not an exception.
        if (Value == null)
        {
            return default;
        }

        if (Value is T tValue)
        {
            return tValue;
        }

        var sourceType = Value.GetType();
        var targetType = typeof(T);

        // Handle AzureDI special types
        if (sourceType.Name == "DateValue" && targetType == typeof(DateTime))
        {
            // The types are matched by name and read through reflection, so no compile-time
            // reference to their library is needed; if any property is missing, control falls
            // through to the later checks.
            var yearProp = sourceType.GetProperty("Year");
            var monthProp = sourceType.GetProperty("Month");
            var dayProp = sourceType.GetProperty("Day");
            
            if (yearProp != null && monthProp != null && dayProp != null)
            {
                var year = (int)yearProp.GetValue(Value)!;
                var month = (int)monthProp.GetValue(Value)!;
                var day = (int)dayProp.GetValue(Value)!;
                return (T)(object)new DateTime(year, month, day);
            }
        }
        
        if (sourceType.Name == "TimeValue" && targetType == typeof(DateTime))
        {
            var hourProp = sourceType.GetProperty("Hour");
            var minuteProp = sourceType.GetProperty("Minute");
            var secondProp = sourceType.GetProperty("Second");
            
            if (hourProp != null && minuteProp != null && secondProp != null)
            {
                var hour = (int)hourProp.GetValue(Value)!;
                var minute = (int)minuteProp.GetValue(Value)!;
                var second = (int)secondProp.GetValue(Value)!;
                // A time-only value is placed on 1 January of year 1.
                return (T)(object)new DateTime(1, 1, 1, hour, minute, second);
            }
        }
        
        if (sourceType.Name == "SelectionMarkState" && targetType == typeof(bool))
        {
            // True only when the enum's text is exactly "Selected".
            return (T)(object)(Value.ToString() == "Selected");
        }

        // Handle DateTimeOffset <-> DateTime conversions
        if (Value is DateTimeOffset dto && targetType == typeof(DateTime))
        {
            // The offset is dropped: 10:00 +02:00 becomes 10:00 with Unspecified kind.
            return (T)(object)dto.DateTime;
        }
        if (Value is DateTime dt && targetType == typeof(DateTimeOffset))
        {
            // Local or Unspecified values get the local offset, Utc values get a zero offset.
            return (T)(object)new DateTimeOffset(dt);
        }
        
        // Handle numeric type conversions
        if (IsNumericType(sourceType) && IsNumericType(targetType))
        {
            // Convert.ChangeType rounds to the nearest value when narrowing (2.7 to int gives 3)
            // and throws OverflowException when the value does not fit.
            return (T)Convert.ChangeType(Value, targetType);
        }

        if (Value is IConvertible convertible)
        {
            object? converted = Value;
            if (IsNumericType(targetType))
            {
                // Everything except digits, commas, dots and minus signs is stripped before
                // parsing with the current culture: "$1,234.50" to double becomes "1,234.50",
                // which under en-US parses as 1234.5; text with no digits leaves an empty string
                // and a FormatException.
                converted = Regex.Replace(Value.ToString(), @"[^0-9,.\-]", "");
            }
            return (T)Convert.ChangeType(converted, typeof(T));
        }
        
        // Fall back to string value for non-IConvertible types like SignDate
        if (!string.IsNullOrEmpty(StringValue) && typeof(T) == typeof(string))
        {
            return (T)(object)StringValue;
        }
        
        throw new InvalidCastException($"Cannot convert {sourceType.Name} to {targetType.Name}. Value does not implement IConvertible and no custom conversion is available.");
    }
    
    private static bool IsNumericType(Type type)
    {
        return type == typeof(byte) || type == typeof(sbyte) || 
               type == typeof(short) || type == typeof(ushort) || 
               type == typeof(int) || type == typeof(uint) || 
               type == typeof(long) || type == typeof(ulong) || 
               type == typeof(float) || type == typeof(double) || 
               type == typeof(decimal);
    }

    public static AiSuggestion Create<T>(T value, double confidence, string suggestionName, string? extension = null)
    {
        // The name comes from the static type argument T, not from the runtime type of the value.
        var name = typeof(T).AssemblyQualifiedName;
#pragma warning disable CS8620
        return new AiSuggestion
        {
            Value = value,
            ValueTypeName = name,
            StringValue = ParseString(value),
            Confidence = confidence,
            FileExtension = extension,
            SuggestionName = suggestionName
        };
#pragma warning restore CS8620
    }

    public static string SanitizeLabel(string? unsanitizedLabel)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(unsanitizedLabel))
        {
            return unsanitizedLabel!;
        }
        // Markers are removed wherever they occur: "Items__LIST__" becomes "Items".
        var labelWithoutFileAppend = unsanitizedLabel.Replace("__FILE__", "");
        var labelWithoutAppends = labelWithoutFileAppend.Replace("__DICT__", "").Replace("__LIST__", "");
        return labelWithoutAppends;
    }
}
