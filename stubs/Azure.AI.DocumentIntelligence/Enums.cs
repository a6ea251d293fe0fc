// Stand-in for Azure.AI.DocumentIntelligence (not served here): the option/kind values the parts use,
// with the wire names of the Document Intelligence REST API (2024-11-30).
using System;

namespace Azure.AI.DocumentIntelligence
{
    /// <summary>
    /// These are plain enums here, while the library declares them as extensible structs. So
    /// default(DocumentFieldType), as the factory uses it, is String here rather than a value with
    /// no name.
    /// </summary>
    public enum DocumentAnalysisFeature { OcrHighResolution, Languages, Barcodes, Formulas, KeyValuePairs, StyleFont, QueryFields, FontStyling = StyleFont }
    public enum AnalyzeOutputOption { Pdf, Figures }
    public enum DocumentFieldType { String, Date, Time, PhoneNumber, Double, Int64, SelectionMark, CountryRegion, Signature, List, Dictionary, Currency, Address, Boolean, SelectionGroup }
    public enum DocumentSelectionMarkState { Selected, Unselected }
    public enum DocumentSignatureType { Signed, Unsigned }
    public enum LengthUnit { Pixel, Inch }
    public enum DocumentTableCellKind { Content, RowHeader, ColumnHeader, StubHead, Description }
    public enum ParagraphRole { PageHeader, PageFooter, PageNumber, Title, SectionHeading, Footnote, FormulaBlock }

    internal static partial class WireNames
    {
        /// <summary>camelCase wire name of an enum value ("KeyValuePairs" -> "keyValuePairs").</summary>
        public static string Of(Enum value)
        {
            if (value is DocumentAnalysisFeature f && f == DocumentAnalysisFeature.StyleFont) return "styleFont";
            var s = value.ToString();
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }

        public static T Parse<T>(string wire, T fallback) where T : struct
        {
            if (string.IsNullOrEmpty(wire)) return fallback;
            return Enum.TryParse<T>(wire, true, out var v) ? v : fallback;
        }

        public static DocumentFieldType FieldType(string wire)
        {
            switch (wire)
            {
                case "number": return DocumentFieldType.Double;
                case "integer": return DocumentFieldType.Int64;
                case "array": return DocumentFieldType.List;
                case "object": return DocumentFieldType.Dictionary;
                default: return Parse(wire, DocumentFieldType.String);
            }
        }
    }
}
