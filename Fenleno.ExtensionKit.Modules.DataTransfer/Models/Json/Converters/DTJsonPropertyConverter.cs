/*
 * Deserializes the abstract DTJsonProperty. It reads the "dataType" field first, creates the
 * matching concrete subclass, and then lets the serializer fill that instance from the same JSON.
 * Only reading is supported. Because CanWrite is false, writing uses the serializer's default
 * handling and WriteJson is not called for it.
 */
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Converters
{
    public class DTJsonPropertyConverter
        : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanRead => true;
 
        public override bool CanConvert(Type objectType)
        {
            // Matches only the exact base type, so when the serializer populates a concrete
            // subclass it does not re-enter this converter.
            return (objectType == typeof(DTJsonProperty));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
 
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            DTJsonProperty result = null;
            // Loading the whole object lets the JSON be read twice: once to peek at "dataType",
            // and again through CreateReader to populate the chosen instance.
            JObject jObject = JObject.Load(reader);
            // A missing "dataType" key gives null here instead of throwing.
            string dataType = jObject["dataType"]?.Value<string>();
            // The parse result is ignored. On failure propertyDataType keeps the default enum value, so
            // whether bad input throws depends on that value lying outside the cases. Parsing is
            // case-sensitive, and numeric strings also parse.
            Enum.TryParse(dataType, out DTJsonDataType propertyDataType);
            
            switch (propertyDataType)
            {
                case DTJsonDataType.Text:
                    result = new DTJsonTextProperty();
                    break;
                    
                case DTJsonDataType.MultilineText:
                    result = new DTJsonMultilineTextProperty();
                    break;

                case DTJsonDataType.Integer:
                    result = new DTJsonIntegerProperty();
                    break;

                case DTJsonDataType.Double:
                    result = new DTJsonDoubleProperty();
                    break;

                case DTJsonDataType.Boolean:
                    result = new DTJsonBooleanProperty();
                    break;

                case DTJsonDataType.Date:
                    result = new DTJsonDateProperty();
                    break;

                case DTJsonDataType.Time:
                    result = new DTJsonTimeProperty();
                    break;

                case DTJsonDataType.Timestamp:
                    result = new DTJsonTimestampProperty();
                    break;

                case DTJsonDataType.Lookup:
                    result = new DTJsonLookupProperty();
                    break;

                case DTJsonDataType.Lookups:
                    result = new DTJsonLookupsProperty();
                    break;

                default:
                    // For a missing key the message reads "Unsupported type: ." because dataType
                    // is null.
                    throw new DataTransferException($"Unsupported type: {dataType}.");
            }

            if (serializer != null)
            {
                // Without a serializer the new instance is returned holding only constructor
                // defaults, with no JSON values copied in.
                serializer.Populate(jObject?.CreateReader(), result);
            }
           
            return result;
        }

    }
}
