/*
 * Fixed sample values and label strings for mock document AI results. The five typed values are
 * read-only properties that build their value again on each read. The labels, keys and item data
 * are public static fields rather than constants, so an assignment anywhere changes the value
 * every later reader sees.
 */
using System;

namespace Fenleno.DocumentAi.Mock
{
    public static  class MockConstants
    {
        public static Int64 Long { get { return 42; } }
        /// <summary>
        /// Built with DateTimeKind.Utc, so comparisons and formatting treat it as universal time,
        /// not local time.
        /// </summary>
        public static DateTime DateTime { get { return new DateTime(2025, 9, 16, 14, 30, 0, DateTimeKind.Utc); } }
        public static string String { get { return "string"; } }
        public static Double Double { get { return 1234.56; } }
        public static Boolean Boolean { get { return true; } }

        /// <summary>
        /// The only label exposed as a read-only property; the labels after it are assignable
        /// fields.
        /// </summary>
        public static string ObjectLabel { get { return "DictionaryValue"; } }
        public static string LongLabel = "Int64Value";
        public static string DateTimeLabel = "DateValue";
        public static string TimeLabel = "TimeValue";
        public static string StringLabel = "StringValue";
        public static string DoubleLabel = "DoubleValue";
        public static string BooleanLabel = "BooleanValue";
        public static string ListLabel = "ListValue";
        public static string FirstValue = "First";
        public static string SecondValue = "Second";
        public static string ThirdValue = "Third";
        public static string FourthValue = "Fourth";
        public static string ItemsLabel = "Items";
        /// <summary>
        /// Key names used within each entry of the items sample; the descriptions and amounts below
        /// are each numbered one to five.
        /// </summary>
        public static string ItemsDescriptionKey = "Description";
        public static string ItemsDescription1 = "Item1";
        public static string ItemsDescription2 = "Item2";
        public static string ItemsDescription3 = "Item3";
        public static string ItemsDescription4 = "Item4";
        public static string ItemsDescription5 = "Item5";
        public static string ItemsAmountKey = "Amount";
        public static Double ItemsAmount1 = 19.99;
        public static Double ItemsAmount2 = 29.99;
        public static Double ItemsAmount3 = 39.99;
        public static Double ItemsAmount4 = 49.99;
        public static Double ItemsAmount5 = 59.99;
        public static string ObjectFirstKey = "key1";
        public static string ObjectFirstValue = "value1";
        public static string ObjectSecondKey = "key2";
        public static string ObjectSecondValue = "value2";
        public static string ClassLabel = "Class";
        public static string ClassName = "Document Ai source class target";
        /// <summary>
        /// These labels begin with double underscores, which sets them apart from the data labels
        /// above.
        /// </summary>
        public static string TestExtractedTextLabel = "__ExtractedText";
        public static string TestExtractedTextSuccessLabel = "__ExtractedTextSuccess";
        public static string TestSystemInstructionsLabel = "__SystemInstructions";
        public static string TestJsonSchema = "__JsonSchema";
    }
}
