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
        private readonly Queue<JToken> _queue;
        private readonly JTokenType _type;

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
                var tokenValue = batchItem?[_key];

                // Missing or null values are skipped, so a null is never cast.
                if (tokenValue == null || tokenValue.Type.Equals(JTokenType.Null)) continue;
                
                switch (_type)
                {
                    case JTokenType.Object:
                        // Wraps the current value in a new container rather than parsing it.
                        batchItem[_key] = new JObject(new JProperty(_key, tokenValue));
                        break;
                    case JTokenType.Array:
                        batchItem[_key] = new JArray(tokenValue);
                        break;
                    case JTokenType.Integer:
                        bool ite;
                        int it;
                        
                        // Parsing goes through the text form, so "42" and 42 both convert; on
                        // failure the original value stays and a warning is logged.
                        ite = int.TryParse(tokenValue.ToString(), out it);
                        if (ite)
                        {
                            batchItem[_key] = (JToken)it;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to integer on json {batchItem}.");
                        break;
                    case JTokenType.Float:
                        bool fte;
                        decimal ft;
                        
                        // decimal is used so the parsed number keeps its decimal digits, e.g.
                        // "1.10" stays 1.10.
                        fte = decimal.TryParse(Convert.ToString((tokenValue as JValue)?.Value ?? tokenValue, CultureInfo.InvariantCulture),
                            NumberStyles.Number, CultureInfo.InvariantCulture, out ft);
                        if (fte)
                        {
                            batchItem[_key] = (JToken)ft;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to float on json {batchItem}.");
                        batchItem[_key] = fte ? (JToken)ft : tokenValue;
                        break;
                    case JTokenType.String:
                        // Any value, including objects and arrays, becomes its JSON text.
                        batchItem[_key] = (JToken) tokenValue.ToString();
                        break;
                    case JTokenType.Boolean:
                        bool bte, bt;
                        
                        bte = bool.TryParse(tokenValue.ToString(), out bt);
                        if (bte)
                        {
                            batchItem[_key] = (JToken)bt;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to boolean on json {batchItem}.");
                        batchItem[_key] = bte ? (JToken)bt : tokenValue;
                        break;
                    case JTokenType.Null:
                        batchItem[_key] = JValue.CreateNull();
                        break;
                    case JTokenType.Undefined:
                        batchItem[_key] = JValue.CreateUndefined();
                        break;
                    case JTokenType.Date:
                        bool dte;
                        DateTime dt;
                        
                        dte = DateTime.TryParse(tokenValue.ToString(), out dt);
                        if (dte)
                        {
                            batchItem[_key] = (JToken)dt;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to date on json {batchItem}.");
                        batchItem[_key] = dte ? (JToken)dt : tokenValue;
                        break;
                    case JTokenType.Bytes:
                        bool bye;
                        byte byt;
                        
                        // Only values from 0 to 255 parse as a byte; anything else keeps its
                        // value.
                        bye = byte.TryParse(tokenValue.ToString(), out byt);
                        if (bye)
                        {
                            batchItem[_key] = (JToken)byt;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to byte on json {batchItem}.");
                        batchItem[_key] = bye ? (JToken)byt : tokenValue;
                        break;
                    case JTokenType.Guid:
                        bool gte;
                        Guid gt;
                        
                        gte = Guid.TryParse(tokenValue.ToString(), out gt);
                        if (gte)
                        {
                            batchItem[_key] = (JToken)gt;
                            break;
                        }
                        
                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to GUID on json {batchItem}.");
                        batchItem[_key] = gte ? (JToken)gt : tokenValue;
                        break;
                    case JTokenType.TimeSpan:
                        bool tte;
                        TimeSpan tt;
                        
                        tte = TimeSpan.TryParse(tokenValue.ToString(), out tt);
                        if (tte)
                        {
                            batchItem[_key] = (JToken)tt;
                            break;
                        }

                        Log.Warning($"[{nameof(CastValue)}] Failed to cast {tokenValue} to time span on json {batchItem}.");
                        batchItem[_key] = tte ? (JToken)tt : tokenValue;
                        break;
                    default:
                        // Token types with no conversion listed here make the step fail through
                        // Modify.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
