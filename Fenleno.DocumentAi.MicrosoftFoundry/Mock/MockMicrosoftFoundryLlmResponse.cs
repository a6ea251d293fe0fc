/*
 * Builds one fixed set of test field values as JSON tokens keyed by label, taking every value from
 * MockConstants so results can be checked against the same constants. The entries cover each basic
 * value kind: whole number, text, date-time, time of day, floating point and boolean. They also
 * include a nested object, a list of plain values and a list of line-item objects. The time entry
 * is the TimeOfDay of the same DateTime constant, so the two entries always agree.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Fenleno.DocumentAi.Mock;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Mock
{
    /// <summary>
    /// The field is static and readonly, but the dictionary and its tokens can still be changed,
    /// and any change is seen by every later reader in the process.
    /// </summary>
    public class MockMicrosoftFoundryLlmResponse
    {
        /// <summary>
        /// Contains all basic data types
        /// </summary>
        public static readonly Dictionary<string, JToken> TestInvoice = new Dictionary<string, JToken>
        {
            [MockConstants.LongLabel] = new JValue(MockConstants.Long),
            [MockConstants.StringLabel] = new JValue(MockConstants.String),
            [MockConstants.DateTimeLabel] = new JValue(MockConstants.DateTime),
            [MockConstants.TimeLabel] = new JValue(MockConstants.DateTime.TimeOfDay),
            [MockConstants.DoubleLabel] = new JValue(MockConstants.Double),
            [MockConstants.BooleanLabel] = new JValue(MockConstants.Boolean),
            [MockConstants.ObjectLabel] = new JObject
            {
                [MockConstants.ObjectFirstKey] = MockConstants.ObjectFirstValue,
                [MockConstants.ObjectSecondKey] = MockConstants.ObjectSecondValue,
            },
            [MockConstants.ListLabel] = new JArray
            {
                new JValue(MockConstants.FirstValue),
                new JValue(MockConstants.SecondValue)
            },
            [MockConstants.ItemsLabel] = new JArray
            {
                new JObject
                {
                    // Five line items, each an object with the same description and amount keys,
                    // so code reading rows gets several entries of one shape in a fixed order.
                    [MockConstants.ItemsDescriptionKey] = MockConstants.ItemsDescription1,
                    [MockConstants.ItemsAmountKey] = MockConstants.ItemsAmount1	
                },
                new JObject
                {
                    [MockConstants.ItemsDescriptionKey] = MockConstants.ItemsDescription2,
                    [MockConstants.ItemsAmountKey] = MockConstants.ItemsAmount2
                },
                new JObject
                {
                    [MockConstants.ItemsDescriptionKey] = MockConstants.ItemsDescription3,
                    [MockConstants.ItemsAmountKey] = MockConstants.ItemsAmount3
                },
                new JObject
                {
                    [MockConstants.ItemsDescriptionKey] = MockConstants.ItemsDescription4,
                    [MockConstants.ItemsAmountKey] = MockConstants.ItemsAmount4
                },
                new JObject
                {
                    [MockConstants.ItemsDescriptionKey] = MockConstants.ItemsDescription5,
                    [MockConstants.ItemsAmountKey] = MockConstants.ItemsAmount5
                },
            },
            
        };

    }
}
