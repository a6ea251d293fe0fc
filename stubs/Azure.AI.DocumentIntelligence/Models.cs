// Stand-in for Azure.AI.DocumentIntelligence (not served here): the result models of an analysis
// (AnalyzeResult and its pages, lines, words, tables, key-value pairs, documents and fields) and of the
// administration listings, each read from the JSON the REST API answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Azure.AI.DocumentIntelligence
{
    internal static partial class J
    {
        public static string Str(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
        public static float? Float(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.Number ? p.GetSingle() : (float?)null;
        public static double? Double(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.Number ? p.GetDouble() : (double?)null;
        public static int Int(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.Number ? p.GetInt32() : 0;
        public static bool Has(JsonElement e, string name, out JsonElement p)
        {
            p = default;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out p) && p.ValueKind != JsonValueKind.Null;
        }
        public static IReadOnlyList<T> List<T>(JsonElement e, string name, Func<JsonElement, T> read)
            => Has(e, name, out var p) && p.ValueKind == JsonValueKind.Array ? p.EnumerateArray().Select(read).ToList() : new List<T>();
        public static IReadOnlyList<float> Floats(JsonElement e, string name) => List(e, name, x => x.GetSingle());
        public static IReadOnlyList<DocumentSpan> Spans(JsonElement e) => List(e, "spans", DocumentSpan.FromJson);
        public static IReadOnlyList<BoundingRegion> Regions(JsonElement e) => List(e, "boundingRegions", BoundingRegion.FromJson);
    }

    public partial class DocumentSpan
    {
        public int Offset { get; internal set; }
        public int Length { get; internal set; }
        internal static DocumentSpan FromJson(JsonElement e) => new DocumentSpan { Offset = J.Int(e, "offset"), Length = J.Int(e, "length") };
    }

    public partial class BoundingRegion
    {
        public int PageNumber { get; internal set; }
        public IReadOnlyList<float> Polygon { get; internal set; } = new List<float>();
        internal static BoundingRegion FromJson(JsonElement e) => new BoundingRegion { PageNumber = J.Int(e, "pageNumber"), Polygon = J.Floats(e, "polygon") };
    }

    public partial class DocumentWord
    {
        public string Content { get; internal set; }
        public IReadOnlyList<float> Polygon { get; internal set; } = new List<float>();
        public DocumentSpan Span { get; internal set; }
        public float Confidence { get; internal set; }
        internal static DocumentWord FromJson(JsonElement e) => new DocumentWord
        {
            Content = J.Str(e, "content"), Polygon = J.Floats(e, "polygon"), Confidence = J.Float(e, "confidence") ?? 0,
            Span = J.Has(e, "span", out var s) ? DocumentSpan.FromJson(s) : null
        };
    }

    public partial class DocumentLine
    {
        public string Content { get; internal set; }
        public IReadOnlyList<float> Polygon { get; internal set; } = new List<float>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        internal static DocumentLine FromJson(JsonElement e) => new DocumentLine { Content = J.Str(e, "content"), Polygon = J.Floats(e, "polygon"), Spans = J.Spans(e) };
    }

    public partial class DocumentSelectionMark
    {
        public DocumentSelectionMarkState State { get; internal set; }
        public IReadOnlyList<float> Polygon { get; internal set; } = new List<float>();
        public float Confidence { get; internal set; }
        /// <summary>
        /// A state other than selected or unselected (matched ignoring case) becomes Unselected
        /// here. The library's extensible struct would keep the unknown string as its value.
        /// </summary>
        internal static DocumentSelectionMark FromJson(JsonElement e) => new DocumentSelectionMark
        {
            State = WireNames.Parse(J.Str(e, "state"), DocumentSelectionMarkState.Unselected), Polygon = J.Floats(e, "polygon"), Confidence = J.Float(e, "confidence") ?? 0
        };
    }

    public partial class DocumentBarcode
    {
        /// <summary>
        /// Kind stays a raw string here, and the barcode's polygon and span are not read. The
        /// library's DocumentBarcode has both, and its kind is struct-typed.
        /// </summary>
        public string Kind { get; internal set; }
        public string Value { get; internal set; }
        public float Confidence { get; internal set; }
        internal static DocumentBarcode FromJson(JsonElement e) => new DocumentBarcode { Kind = J.Str(e, "kind"), Value = J.Str(e, "value"), Confidence = J.Float(e, "confidence") ?? 0 };
    }

    public partial class DocumentPage
    {
        public int PageNumber { get; internal set; }
        public float? Angle { get; internal set; }
        public float? Width { get; internal set; }
        public float? Height { get; internal set; }
        public LengthUnit? Unit { get; internal set; }
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        public IReadOnlyList<DocumentWord> Words { get; internal set; } = new List<DocumentWord>();
        public IReadOnlyList<DocumentSelectionMark> SelectionMarks { get; internal set; } = new List<DocumentSelectionMark>();
        public IReadOnlyList<DocumentLine> Lines { get; internal set; } = new List<DocumentLine>();
        public IReadOnlyList<DocumentBarcode> Barcodes { get; internal set; } = new List<DocumentBarcode>();
        /// <summary>
        /// A page's formulas are not read here, though the library's page exposes them. An unknown
        /// unit string becomes Pixel here instead of being kept, as the library's struct would keep
        /// it.
        /// </summary>
        internal static DocumentPage FromJson(JsonElement e) => new DocumentPage
        {
            PageNumber = J.Int(e, "pageNumber"), Angle = J.Float(e, "angle"), Width = J.Float(e, "width"), Height = J.Float(e, "height"),
            Unit = J.Str(e, "unit") is string u ? WireNames.Parse(u, LengthUnit.Pixel) : (LengthUnit?)null,
            Spans = J.Spans(e), Words = J.List(e, "words", DocumentWord.FromJson), SelectionMarks = J.List(e, "selectionMarks", DocumentSelectionMark.FromJson),
            Lines = J.List(e, "lines", DocumentLine.FromJson), Barcodes = J.List(e, "barcodes", DocumentBarcode.FromJson)
        };
    }

    public partial class DocumentParagraph
    {
        public ParagraphRole? Role { get; internal set; }
        public string Content { get; internal set; }
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        /// <summary>
        /// An unknown role string becomes Title here, not a new role value as in the library.
        /// </summary>
        internal static DocumentParagraph FromJson(JsonElement e) => new DocumentParagraph
        {
            Role = J.Str(e, "role") is string r ? WireNames.Parse(r, ParagraphRole.Title) : (ParagraphRole?)null,
            Content = J.Str(e, "content"), BoundingRegions = J.Regions(e), Spans = J.Spans(e)
        };
    }

    public partial class DocumentTableCell
    {
        public DocumentTableCellKind? Kind { get; internal set; }
        public int RowIndex { get; internal set; }
        public int ColumnIndex { get; internal set; }
        public int? RowSpan { get; internal set; }
        public int? ColumnSpan { get; internal set; }
        public string Content { get; internal set; }
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        /// <summary>
        /// An unknown cell kind becomes Content here, where the library would keep the unknown
        /// kind.
        /// </summary>
        internal static DocumentTableCell FromJson(JsonElement e) => new DocumentTableCell
        {
            Kind = J.Str(e, "kind") is string k ? WireNames.Parse(k, DocumentTableCellKind.Content) : (DocumentTableCellKind?)null,
            RowIndex = J.Int(e, "rowIndex"), ColumnIndex = J.Int(e, "columnIndex"),
            RowSpan = J.Has(e, "rowSpan", out var rs) ? rs.GetInt32() : (int?)null, ColumnSpan = J.Has(e, "columnSpan", out var cs) ? cs.GetInt32() : (int?)null,
            Content = J.Str(e, "content"), BoundingRegions = J.Regions(e), Spans = J.Spans(e)
        };
    }

    public partial class DocumentTable
    {
        public int RowCount { get; internal set; }
        public int ColumnCount { get; internal set; }
        public IReadOnlyList<DocumentTableCell> Cells { get; internal set; } = new List<DocumentTableCell>();
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        internal static DocumentTable FromJson(JsonElement e) => new DocumentTable
        {
            RowCount = J.Int(e, "rowCount"), ColumnCount = J.Int(e, "columnCount"), Cells = J.List(e, "cells", DocumentTableCell.FromJson),
            BoundingRegions = J.Regions(e), Spans = J.Spans(e)
        };
    }

    public partial class DocumentCaption
    {
        public string Content { get; internal set; }
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        internal static DocumentCaption FromJson(JsonElement e) => new DocumentCaption { Content = J.Str(e, "content"), Spans = J.Spans(e) };
    }

    public partial class DocumentFigure
    {
        public string Id { get; internal set; }
        public DocumentCaption Caption { get; internal set; }
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        internal static DocumentFigure FromJson(JsonElement e) => new DocumentFigure
        {
            Id = J.Str(e, "id"), Caption = J.Has(e, "caption", out var c) ? DocumentCaption.FromJson(c) : null, BoundingRegions = J.Regions(e), Spans = J.Spans(e)
        };
    }

    public partial class DocumentSection
    {
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        public IReadOnlyList<string> Elements { get; internal set; } = new List<string>();
        internal static DocumentSection FromJson(JsonElement e) => new DocumentSection { Spans = J.Spans(e), Elements = J.List(e, "elements", x => x.GetString()) };
    }

    public partial class DocumentKeyValueElement
    {
        public string Content { get; internal set; }
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        internal static DocumentKeyValueElement FromJson(JsonElement e) => new DocumentKeyValueElement { Content = J.Str(e, "content"), BoundingRegions = J.Regions(e), Spans = J.Spans(e) };
    }

    public partial class DocumentKeyValuePair
    {
        public DocumentKeyValueElement Key { get; internal set; }
        public DocumentKeyValueElement Value { get; internal set; }
        public float Confidence { get; internal set; }
        internal static DocumentKeyValuePair FromJson(JsonElement e) => new DocumentKeyValuePair
        {
            Key = J.Has(e, "key", out var k) ? DocumentKeyValueElement.FromJson(k) : null,
            Value = J.Has(e, "value", out var v) ? DocumentKeyValueElement.FromJson(v) : null,
            Confidence = J.Float(e, "confidence") ?? 0
        };
    }

    public partial class DocumentStyle
    {
        public bool? IsHandwritten { get; internal set; }
        public string SimilarFontFamily { get; internal set; }
        public string Color { get; internal set; }
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        public float Confidence { get; internal set; }
        /// <summary>
        /// Font style, font weight and background color are not read here, though the library's
        /// DocumentStyle exposes them.
        /// </summary>
        internal static DocumentStyle FromJson(JsonElement e) => new DocumentStyle
        {
            IsHandwritten = J.Has(e, "isHandwritten", out var h) ? h.GetBoolean() : (bool?)null, SimilarFontFamily = J.Str(e, "similarFontFamily"),
            Color = J.Str(e, "color"), Spans = J.Spans(e), Confidence = J.Float(e, "confidence") ?? 0
        };
    }

    public partial class DocumentLanguage
    {
        public string Locale { get; internal set; }
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        public float Confidence { get; internal set; }
        internal static DocumentLanguage FromJson(JsonElement e) => new DocumentLanguage { Locale = J.Str(e, "locale"), Spans = J.Spans(e), Confidence = J.Float(e, "confidence") ?? 0 };
    }

    public partial class DocumentIntelligenceWarning
    {
        public string Code { get; internal set; }
        public string Message { get; internal set; }
        public string Target { get; internal set; }
        internal static DocumentIntelligenceWarning FromJson(JsonElement e) => new DocumentIntelligenceWarning { Code = J.Str(e, "code"), Message = J.Str(e, "message"), Target = J.Str(e, "target") };
    }

    public partial class CurrencyValue
    {
        public double Amount { get; internal set; }
        public string CurrencySymbol { get; internal set; }
        public string CurrencyCode { get; internal set; }
        internal static CurrencyValue FromJson(JsonElement e) => new CurrencyValue { Amount = J.Double(e, "amount") ?? 0, CurrencySymbol = J.Str(e, "currencySymbol"), CurrencyCode = J.Str(e, "currencyCode") };
    }

    public partial class AddressValue
    {
        public string HouseNumber { get; internal set; }
        public string PoBox { get; internal set; }
        public string Road { get; internal set; }
        public string City { get; internal set; }
        public string State { get; internal set; }
        public string PostalCode { get; internal set; }
        public string CountryRegion { get; internal set; }
        public string StreetAddress { get; internal set; }
        public string Unit { get; internal set; }
        public string CityDistrict { get; internal set; }
        public string StateDistrict { get; internal set; }
        public string Suburb { get; internal set; }
        public string House { get; internal set; }
        public string Level { get; internal set; }
        internal static AddressValue FromJson(JsonElement e) => new AddressValue
        {
            HouseNumber = J.Str(e, "houseNumber"), PoBox = J.Str(e, "poBox"), Road = J.Str(e, "road"), City = J.Str(e, "city"), State = J.Str(e, "state"),
            PostalCode = J.Str(e, "postalCode"), CountryRegion = J.Str(e, "countryRegion"), StreetAddress = J.Str(e, "streetAddress"), Unit = J.Str(e, "unit"),
            CityDistrict = J.Str(e, "cityDistrict"), StateDistrict = J.Str(e, "stateDistrict"), Suburb = J.Str(e, "suburb"), House = J.Str(e, "house"), Level = J.Str(e, "level")
        };
    }

    /// <summary>One extracted field; the Value* member matching FieldType holds the value.</summary>
    public partial class DocumentField
    {
        public DocumentFieldType FieldType { get; internal set; }
        public string ValueString { get; internal set; }
        public DateTimeOffset? ValueDate { get; internal set; }
        public TimeSpan? ValueTime { get; internal set; }
        public string ValuePhoneNumber { get; internal set; }
        public double? ValueDouble { get; internal set; }
        public long? ValueInt64 { get; internal set; }
        public DocumentSelectionMarkState? ValueSelectionMark { get; internal set; }
        public DocumentSignatureType? ValueSignature { get; internal set; }
        public string ValueCountryRegion { get; internal set; }
        public IReadOnlyList<DocumentField> ValueList { get; internal set; } = new List<DocumentField>();
        public IReadOnlyDictionary<string, DocumentField> ValueDictionary { get; internal set; } = new Dictionary<string, DocumentField>();
        public CurrencyValue ValueCurrency { get; internal set; }
        public AddressValue ValueAddress { get; internal set; }
        public bool? ValueBoolean { get; internal set; }
        public IReadOnlyList<string> ValueSelectionGroup { get; internal set; } = new List<string>();
        public string Content { get; internal set; }
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        public float? Confidence { get; internal set; }

        internal static DocumentField FromJson(JsonElement e)
        {
            // An unknown type string maps to String through WireNames.FieldType, and so does a
            // missing "type", because J.Str gives null and Parse returns the fallback. The library
            // would keep an unknown type as its own value.
            var f = new DocumentField
            {
                FieldType = WireNames.FieldType(J.Str(e, "type")), Content = J.Str(e, "content"), Confidence = J.Float(e, "confidence"),
                BoundingRegions = J.Regions(e), Spans = J.Spans(e),
                ValueString = J.Str(e, "valueString"), ValuePhoneNumber = J.Str(e, "valuePhoneNumber"), ValueCountryRegion = J.Str(e, "valueCountryRegion"),
                ValueDouble = J.Double(e, "valueNumber"),
                ValueList = J.List(e, "valueArray", FromJson),
                ValueSelectionGroup = J.List(e, "valueSelectionGroup", x => x.GetString())
            };
            if (J.Str(e, "valueDate") is string d && DateTimeOffset.TryParse(d, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var date)) f.ValueDate = date;
            if (J.Str(e, "valueTime") is string t && TimeSpan.TryParse(t, System.Globalization.CultureInfo.InvariantCulture, out var time)) f.ValueTime = time;
            if (J.Has(e, "valueInteger", out var i)) f.ValueInt64 = i.GetInt64();
            if (J.Has(e, "valueBoolean", out var b)) f.ValueBoolean = b.GetBoolean();
            if (J.Str(e, "valueSelectionMark") is string sm) f.ValueSelectionMark = WireNames.Parse(sm, DocumentSelectionMarkState.Unselected);
            if (J.Str(e, "valueSignature") is string sg) f.ValueSignature = WireNames.Parse(sg, DocumentSignatureType.Unsigned);
            if (J.Has(e, "valueObject", out var o) && o.ValueKind == JsonValueKind.Object)
                f.ValueDictionary = o.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
            if (J.Has(e, "valueCurrency", out var c)) f.ValueCurrency = CurrencyValue.FromJson(c);
            if (J.Has(e, "valueAddress", out var a)) f.ValueAddress = AddressValue.FromJson(a);
            return f;
        }
    }

    public partial class AnalyzedDocument
    {
        public string DocumentType { get; internal set; }
        public IReadOnlyList<BoundingRegion> BoundingRegions { get; internal set; } = new List<BoundingRegion>();
        public IReadOnlyList<DocumentSpan> Spans { get; internal set; } = new List<DocumentSpan>();
        public IReadOnlyDictionary<string, DocumentField> Fields { get; internal set; } = new Dictionary<string, DocumentField>();
        public float Confidence { get; internal set; }
        internal static AnalyzedDocument FromJson(JsonElement e) => new AnalyzedDocument
        {
            DocumentType = J.Str(e, "docType"), BoundingRegions = J.Regions(e), Spans = J.Spans(e), Confidence = J.Float(e, "confidence") ?? 0,
            Fields = J.Has(e, "fields", out var f) && f.ValueKind == JsonValueKind.Object
                ? f.EnumerateObject().ToDictionary(p => p.Name, p => DocumentField.FromJson(p.Value)) : new Dictionary<string, DocumentField>()
        };
    }

    /// <summary>The result of one analysis (or classification) operation.</summary>
    public partial class AnalyzeResult
    {
        public string ApiVersion { get; internal set; }
        public string ModelId { get; internal set; }
        public string Content { get; internal set; }
        public IReadOnlyList<DocumentPage> Pages { get; internal set; } = new List<DocumentPage>();
        public IReadOnlyList<DocumentParagraph> Paragraphs { get; internal set; } = new List<DocumentParagraph>();
        public IReadOnlyList<DocumentTable> Tables { get; internal set; } = new List<DocumentTable>();
        public IReadOnlyList<DocumentFigure> Figures { get; internal set; } = new List<DocumentFigure>();
        public IReadOnlyList<DocumentSection> Sections { get; internal set; } = new List<DocumentSection>();
        public IReadOnlyList<DocumentKeyValuePair> KeyValuePairs { get; internal set; } = new List<DocumentKeyValuePair>();
        public IReadOnlyList<DocumentStyle> Styles { get; internal set; } = new List<DocumentStyle>();
        public IReadOnlyList<DocumentLanguage> Languages { get; internal set; } = new List<DocumentLanguage>();
        public IReadOnlyList<AnalyzedDocument> Documents { get; internal set; } = new List<AnalyzedDocument>();
        public IReadOnlyList<DocumentIntelligenceWarning> Warnings { get; internal set; } = new List<DocumentIntelligenceWarning>();

        /// <summary>
        /// ContentFormat and StringIndexType are not read here, though the library's AnalyzeResult
        /// exposes both.
        /// </summary>
        internal static AnalyzeResult FromJson(JsonElement e) => new AnalyzeResult
        {
            ApiVersion = J.Str(e, "apiVersion"), ModelId = J.Str(e, "modelId"), Content = J.Str(e, "content"),
            Pages = J.List(e, "pages", DocumentPage.FromJson), Paragraphs = J.List(e, "paragraphs", DocumentParagraph.FromJson),
            Tables = J.List(e, "tables", DocumentTable.FromJson), Figures = J.List(e, "figures", DocumentFigure.FromJson),
            Sections = J.List(e, "sections", DocumentSection.FromJson), KeyValuePairs = J.List(e, "keyValuePairs", DocumentKeyValuePair.FromJson),
            Styles = J.List(e, "styles", DocumentStyle.FromJson), Languages = J.List(e, "languages", DocumentLanguage.FromJson),
            Documents = J.List(e, "documents", AnalyzedDocument.FromJson), Warnings = J.List(e, "warnings", DocumentIntelligenceWarning.FromJson)
        };
    }

    public partial class ClassifierDocumentTypeDetails
    {
        public string SourceKind { get; internal set; }
        public string ContainerUrl { get; internal set; }
        /// <summary>
        /// The library exposes the blob source as an object with a container Uri and a prefix, and
        /// also has a file-list source. Here only the container URL string is kept, and the prefix
        /// and any file-list source are dropped.
        /// </summary>
        internal static ClassifierDocumentTypeDetails FromJson(JsonElement e)
        {
            var d = new ClassifierDocumentTypeDetails { SourceKind = J.Str(e, "sourceKind") };
            if (J.Has(e, "azureBlobSource", out var b)) d.ContainerUrl = J.Str(b, "containerUrl");
            return d;
        }
    }

    public partial class DocumentClassifierDetails
    {
        public string ClassifierId { get; internal set; }
        public string Description { get; internal set; }
        public DateTimeOffset CreatedOn { get; internal set; }
        public string ApiVersion { get; internal set; }
        public IReadOnlyDictionary<string, ClassifierDocumentTypeDetails> DocumentTypes { get; internal set; } = new Dictionary<string, ClassifierDocumentTypeDetails>();
        /// <summary>
        /// The library's classifier details also carry an expiry time and warnings, which are not
        /// read here.
        /// </summary>
        internal static DocumentClassifierDetails FromJson(JsonElement e) => new DocumentClassifierDetails
        {
            ClassifierId = J.Str(e, "classifierId"), Description = J.Str(e, "description"), ApiVersion = J.Str(e, "apiVersion"),
            CreatedOn = J.Str(e, "createdDateTime") is string c && DateTimeOffset.TryParse(c, out var dt) ? dt : default,
            DocumentTypes = J.Has(e, "docTypes", out var t) && t.ValueKind == JsonValueKind.Object
                ? t.EnumerateObject().ToDictionary(p => p.Name, p => ClassifierDocumentTypeDetails.FromJson(p.Value)) : new Dictionary<string, ClassifierDocumentTypeDetails>()
        };
    }

    public partial class DocumentModelDetails
    {
        public string ModelId { get; internal set; }
        public string Description { get; internal set; }
        public DateTimeOffset CreatedOn { get; internal set; }
        public string ApiVersion { get; internal set; }
        public IReadOnlyDictionary<string, string> Tags { get; internal set; } = new Dictionary<string, string>();
        /// <summary>
        /// Only these five members are read here. The library's model details also carry document
        /// types and an expiry time, which stay absent here.
        /// </summary>
        internal static DocumentModelDetails FromJson(JsonElement e) => new DocumentModelDetails
        {
            ModelId = J.Str(e, "modelId"), Description = J.Str(e, "description"), ApiVersion = J.Str(e, "apiVersion"),
            CreatedOn = J.Str(e, "createdDateTime") is string c && DateTimeOffset.TryParse(c, out var dt) ? dt : default,
            Tags = J.Has(e, "tags", out var t) && t.ValueKind == JsonValueKind.Object ? t.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString()) : new Dictionary<string, string>()
        };
    }
}
