/*
 * Converts the value under one key in each object of a caller-supplied queue to a chosen JSON
 * token type, replacing it in place. ExecuteAction, run through the base class's Modify, drains
 * the queue item by item, skips missing or null values and picks a conversion by target type.
 * Scalar targets parse the value's text; on failure they log a Serilog warning and keep the
 * original value. Container, string, null and undefined targets rebuild or replace the value
 * directly, and an unsupported target throws, which Modify reports with the action name, path and
 * key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CastAction
{
    /// <summary>
    /// Converts the key's value in every queued object to the given token type by parsing its text
    /// form.
    /// </summary>
    public class CastValue : MappingAction
    {
        /// <summary>
        /// Shared with the caller and emptied by ExecuteAction, so a second run converts nothing
        /// unless the queue is refilled.
        /// </summary>
        private readonly Queue<JToken> _queue;
        /// <summary>
        /// Target token type; it selects the same switch branch for every item in a run.
        /// </summary>
        private readonly JTokenType _type;

        /// <summary>
        /// The path is not used to find values here, since the queue already holds the targets; the
        /// base class includes it when wrapping a failure.
        /// </summary>
        public CastValue(string path, Queue<JToken> queue, string key, JTokenType type) : base(path, key)
        {
            _queue = queue;
            _type = type;
        }

        protected override void ExecuteAction()
        {
            while (_queue.Count != 0)
            {
                var batchItem = _queue.Dequeue();
                // A null queue item yields a null value and is skipped like a missing key.
                var tokenValue = batchItem?[_key];

                // Missing or null values are skipped, so a null is never cast.
                if (tokenValue == null || tokenValue.Type.Equals(JTokenType.Null)) continue;
                
                switch (_type)
                {
                    // For key a holding 5 the result is a holding {"a": 5}, so the key name
                    // appears twice.
                    case JTokenType.Object:
                        // Wraps the current value in a new container rather than parsing it.
                        batchItem[_key] = new JObject(new JProperty(_key, tokenValue));
                        break;
                    // The value becomes the only element, e.g. 5 becomes [5].
                    case JTokenType.Array:
                        batchItem[_key] = new JArray(tokenValue);
                        break;
                    case JTokenType.Integer:
                        bool intParsed;
                        int intValue;
                        
                        // Parsing goes through the text form, so "42" and 42 both convert; on
                        // failure the original value stays and a warning is logged.
                        intParsed = int.TryParse(tokenValue.ToString(), out intValue);
                        // The parse uses integer style and the current culture, so text such as
                        // "3000000000" (above int range) or "4.0" fails and stays unchanged.
                        if (intParsed)
                        {
                            batchItem[_key] = (JToken)intValue;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to integer on json {batchItem}.");
                        break;
                    case JTokenType.Float:
                        bool decimalParsed;
                        decimal decimalValue;
                        
                        // decimal is used so the parsed number keeps its decimal digits, e.g.
                        // "1.10" stays 1.10.
                        decimalParsed = decimal.TryParse(Convert.ToString((tokenValue as JValue)?.Value ?? tokenValue, CultureInfo.InvariantCulture),
                            NumberStyles.Number, CultureInfo.InvariantCulture, out decimalValue);
                        // A JValue's underlying value is formatted with the invariant culture, so
                        // a double 1.5 yields "1.5" on any machine; NumberStyles.Number accepts
                        // "1,234.5" as 1234.5 but rejects exponent forms such as "1e5", and
                        // objects or arrays fail because their JSON text is parsed.
                        if (decimalParsed)
                        {
                            batchItem[_key] = (JToken)decimalValue;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to float on json {batchItem}.");
                        batchItem[_key] = decimalParsed ? (JToken)decimalValue : tokenValue;
                        break;
                    case JTokenType.String:
                        // Any value, including objects and arrays, becomes its JSON text.
                        batchItem[_key] = (JToken) tokenValue.ToString();
                        break;
                    // bool.TryParse accepts true or false in any letter case, so a boolean token
                    // round-trips, while "1" or "yes" fails and is kept.
                    case JTokenType.Boolean:
                        bool boolParsed, boolValue;
                        
                        boolParsed = bool.TryParse(tokenValue.ToString(), out boolValue);
                        if (boolParsed)
                        {
                            batchItem[_key] = (JToken)boolValue;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to boolean on json {batchItem}.");
                        batchItem[_key] = boolParsed ? (JToken)boolValue : tokenValue;
                        break;
                    // This branch and the Undefined one replace the value outright without
                    // inspecting it.
                    case JTokenType.Null:
                        batchItem[_key] = JValue.CreateNull();
                        break;
                    case JTokenType.Undefined:
                        batchItem[_key] = JValue.CreateUndefined();
                        break;
                    case JTokenType.Date:
                        bool dateParsed;
                        DateTime dateValue;
                        
                        // DateTime.TryParse follows the current culture, so the same text can
                        // parse differently or fail depending on the machine's settings.
                        dateParsed = DateTime.TryParse(tokenValue.ToString(), out dateValue);
                        if (dateParsed)
                        {
                            batchItem[_key] = (JToken)dateValue;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to date on json {batchItem}.");
                        batchItem[_key] = dateParsed ? (JToken)dateValue : tokenValue;
                        break;
                    case JTokenType.Bytes:
                        bool byteParsed;
                        byte byteValue;
                        
                        // Only values from 0 to 255 parse as a byte; anything else keeps its
                        // value.
                        byteParsed = byte.TryParse(tokenValue.ToString(), out byteValue);
                        if (byteParsed)
                        {
                            batchItem[_key] = (JToken)byteValue;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to byte on json {batchItem}.");
                        batchItem[_key] = byteParsed ? (JToken)byteValue : tokenValue;
                        break;
                    case JTokenType.Guid:
                        bool guidParsed;
                        Guid guidValue;
                        
                        // Guid.TryParse accepts the common text formats, with or without hyphens
                        // or braces.
                        guidParsed = Guid.TryParse(tokenValue.ToString(), out guidValue);
                        if (guidParsed)
                        {
                            batchItem[_key] = (JToken)guidValue;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to GUID on json {batchItem}.");
                        batchItem[_key] = guidParsed ? (JToken)guidValue : tokenValue;
                        break;
                    case JTokenType.TimeSpan:
                        bool timeSpanParsed;
                        TimeSpan timeSpanValue;
                        
                        // A bare number is read as days, so "90" becomes 90 days, while "1:30"
                        // becomes one hour thirty minutes.
                        timeSpanParsed = TimeSpan.TryParse(tokenValue.ToString(), out timeSpanValue);
                        if (timeSpanParsed)
                        {
                            batchItem[_key] = (JToken)timeSpanValue;
                            break;
                        }

                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to time span on json {batchItem}.");
                        batchItem[_key] = timeSpanParsed ? (JToken)timeSpanValue : tokenValue;
                        break;
                    // This is reached only once a non-null value exists, so a run where every
                    // value is missing or null finishes without error even for an unsupported
                    // target such as Uri.
                    default:
                        // Token types with no conversion listed here make the step fail through
                        // Modify.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
