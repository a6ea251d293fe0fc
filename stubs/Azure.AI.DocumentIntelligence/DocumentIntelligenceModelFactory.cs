// Stand-in for Azure.AI.DocumentIntelligence (not served here): DocumentIntelligenceModelFactory, which builds
// the result models in memory (used by the parts' mock services and tests).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Azure.AI.DocumentIntelligence
{
    public static partial class DocumentIntelligenceModelFactory
    {
        public static DocumentSpan DocumentSpan(int offset = 0, int length = 0) => new DocumentSpan { Offset = offset, Length = length };

        /// <summary>
        /// Content falls back to valueString when no content is given, so a field built with only
        /// valueString "abc" reads "abc" from both; the library's factory stores content as passed
        /// and leaves it null.
        /// </summary>
        public static DocumentField DocumentField(DocumentFieldType type = default, string valueString = null, DateTimeOffset? valueDate = null,
            TimeSpan? valueTime = null, string valuePhoneNumber = null, double? valueDouble = null, long? valueInt64 = null,
            DocumentSelectionMarkState? valueSelectionMark = null, DocumentSignatureType? valueSignature = null, string valueCountryRegion = null,
            IEnumerable<DocumentField> valueList = null, IReadOnlyDictionary<string, DocumentField> valueDictionary = null, CurrencyValue valueCurrency = null,
            AddressValue valueAddress = null, bool? valueBoolean = null, IEnumerable<string> valueSelectionGroup = null, string content = null,
            IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null, float? confidence = null)
            => new DocumentField
            {
                FieldType = type, ValueString = valueString, ValueDate = valueDate, ValueTime = valueTime, ValuePhoneNumber = valuePhoneNumber,
                ValueDouble = valueDouble, ValueInt64 = valueInt64, ValueSelectionMark = valueSelectionMark, ValueSignature = valueSignature,
                ValueCountryRegion = valueCountryRegion, ValueList = valueList?.ToList() ?? new List<DocumentField>(),
                ValueDictionary = valueDictionary ?? new Dictionary<string, DocumentField>(), ValueCurrency = valueCurrency, ValueAddress = valueAddress,
                ValueBoolean = valueBoolean, ValueSelectionGroup = valueSelectionGroup?.ToList() ?? new List<string>(), Content = content ?? valueString,
                BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>(), Confidence = confidence
            };

        public static IReadOnlyDictionary<string, DocumentField> DocumentFieldDictionary(IDictionary<string, DocumentField> fields)
            => new Dictionary<string, DocumentField>(fields ?? new Dictionary<string, DocumentField>());

        public static CurrencyValue CurrencyValue(double amount = 0, string currencySymbol = null, string currencyCode = null)
            => new CurrencyValue { Amount = amount, CurrencySymbol = currencySymbol, CurrencyCode = currencyCode };

        /// <summary>
        /// City takes locality only when city is null, and Suburb takes neighborhood only when
        /// suburb is null, and neither argument is kept on its own; the library's factory does not
        /// substitute one argument for another.
        /// </summary>
        public static AddressValue AddressValue(string houseNumber = null, string poBox = null, string road = null, string city = null, string state = null,
            string postalCode = null, string countryRegion = null, string streetAddress = null, string suburb = null, string houseName = null,
            string locality = null, string neighborhood = null, string unit = null, string level = null, string cityDistrict = null, string stateDistrict = null)
            => new AddressValue
            {
                HouseNumber = houseNumber, PoBox = poBox, Road = road, City = city ?? locality, State = state, PostalCode = postalCode,
                CountryRegion = countryRegion, StreetAddress = streetAddress, Suburb = suburb ?? neighborhood, House = houseName, Unit = unit, Level = level,
                CityDistrict = cityDistrict, StateDistrict = stateDistrict
            };

        public static DocumentWord DocumentWord(string content = null, IEnumerable<float> polygon = null, DocumentSpan span = null, float confidence = 0)
            => new DocumentWord { Content = content, Polygon = polygon?.ToList() ?? new List<float>(), Span = span, Confidence = confidence };

        public static DocumentLine DocumentLine(string content = null, IEnumerable<float> polygon = null, IEnumerable<DocumentSpan> spans = null)
            => new DocumentLine { Content = content, Polygon = polygon?.ToList() ?? new List<float>(), Spans = spans?.ToList() ?? new List<DocumentSpan>() };

        public static DocumentPage DocumentPage(int pageNumber = 0, float? angle = null, float? width = null, float? height = null, LengthUnit? unit = null,
            IEnumerable<DocumentSpan> spans = null, IEnumerable<DocumentWord> words = null, IEnumerable<DocumentSelectionMark> selectionMarks = null,
            IEnumerable<DocumentLine> lines = null, IEnumerable<DocumentBarcode> barcodes = null)
            => new DocumentPage
            {
                PageNumber = pageNumber, Angle = angle, Width = width, Height = height, Unit = unit, Spans = spans?.ToList() ?? new List<DocumentSpan>(),
                Words = words?.ToList() ?? new List<DocumentWord>(), SelectionMarks = selectionMarks?.ToList() ?? new List<DocumentSelectionMark>(),
                Lines = lines?.ToList() ?? new List<DocumentLine>(), Barcodes = barcodes?.ToList() ?? new List<DocumentBarcode>()
            };

        public static DocumentParagraph DocumentParagraph(ParagraphRole? role = null, string content = null, IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null)
            => new DocumentParagraph { Role = role, Content = content, BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>() };

        public static DocumentTableCell DocumentTableCell(DocumentTableCellKind? kind = null, int rowIndex = 0, int columnIndex = 0, int? rowSpan = null, int? columnSpan = null,
            string content = null, IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null)
            => new DocumentTableCell
            {
                Kind = kind, RowIndex = rowIndex, ColumnIndex = columnIndex, RowSpan = rowSpan, ColumnSpan = columnSpan, Content = content,
                BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>()
            };

        public static DocumentTable DocumentTable(int rowCount = 0, int columnCount = 0, IEnumerable<DocumentTableCell> cells = null, IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null)
            => new DocumentTable
            {
                RowCount = rowCount, ColumnCount = columnCount, Cells = cells?.ToList() ?? new List<DocumentTableCell>(),
                BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>()
            };

        public static DocumentCaption DocumentCaption(string content = null, IEnumerable<DocumentSpan> spans = null)
            => new DocumentCaption { Content = content, Spans = spans?.ToList() ?? new List<DocumentSpan>() };

        public static DocumentFigure DocumentFigure(IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null, string id = null, DocumentCaption caption = null)
            => new DocumentFigure { BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>(), Id = id, Caption = caption };

        public static DocumentSection DocumentSection(IEnumerable<DocumentSpan> spans = null, IEnumerable<string> elements = null)
            => new DocumentSection { Spans = spans?.ToList() ?? new List<DocumentSpan>(), Elements = elements?.ToList() ?? new List<string>() };

        public static DocumentKeyValueElement DocumentKeyValueElement(string content = null, IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null)
            => new DocumentKeyValueElement { Content = content, BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>() };

        public static DocumentKeyValuePair DocumentKeyValuePair(DocumentKeyValueElement key = null, DocumentKeyValueElement value = null, float confidence = 0)
            => new DocumentKeyValuePair { Key = key, Value = value, Confidence = confidence };

        public static DocumentStyle DocumentStyle(bool? isHandwritten = null, string similarFontFamily = null, string color = null, IEnumerable<DocumentSpan> spans = null, float confidence = 0)
            => new DocumentStyle { IsHandwritten = isHandwritten, SimilarFontFamily = similarFontFamily, Color = color, Spans = spans?.ToList() ?? new List<DocumentSpan>(), Confidence = confidence };

        public static DocumentLanguage DocumentLanguage(string locale = null, IEnumerable<DocumentSpan> spans = null, float confidence = 0)
            => new DocumentLanguage { Locale = locale, Spans = spans?.ToList() ?? new List<DocumentSpan>(), Confidence = confidence };

        public static DocumentIntelligenceWarning DocumentIntelligenceWarning(string code = null, string message = null, string target = null)
            => new DocumentIntelligenceWarning { Code = code, Message = message, Target = target };

        public static AnalyzedDocument AnalyzedDocument(string docType = null, IEnumerable<BoundingRegion> boundingRegions = null, IEnumerable<DocumentSpan> spans = null,
            IReadOnlyDictionary<string, DocumentField> fields = null, float confidence = 0)
            => new AnalyzedDocument
            {
                DocumentType = docType, BoundingRegions = boundingRegions?.ToList() ?? new List<BoundingRegion>(), Spans = spans?.ToList() ?? new List<DocumentSpan>(),
                Fields = fields ?? new Dictionary<string, DocumentField>(), Confidence = confidence
            };

        public static AnalyzeResult AnalyzeResult(string apiVersion = null, string modelId = null, string content = null, IEnumerable<DocumentPage> pages = null,
            IEnumerable<DocumentParagraph> paragraphs = null, IEnumerable<DocumentTable> tables = null, IEnumerable<DocumentFigure> figures = null,
            IEnumerable<DocumentSection> sections = null, IEnumerable<DocumentKeyValuePair> keyValuePairs = null, IEnumerable<DocumentStyle> styles = null,
            IEnumerable<DocumentLanguage> languages = null, IEnumerable<AnalyzedDocument> documents = null, IEnumerable<DocumentIntelligenceWarning> warnings = null)
            => new AnalyzeResult
            {
                ApiVersion = apiVersion, ModelId = modelId, Content = content, Pages = pages?.ToList() ?? new List<DocumentPage>(),
                Paragraphs = paragraphs?.ToList() ?? new List<DocumentParagraph>(), Tables = tables?.ToList() ?? new List<DocumentTable>(),
                Figures = figures?.ToList() ?? new List<DocumentFigure>(), Sections = sections?.ToList() ?? new List<DocumentSection>(),
                KeyValuePairs = keyValuePairs?.ToList() ?? new List<DocumentKeyValuePair>(), Styles = styles?.ToList() ?? new List<DocumentStyle>(),
                Languages = languages?.ToList() ?? new List<DocumentLanguage>(), Documents = documents?.ToList() ?? new List<AnalyzedDocument>(),
                Warnings = warnings?.ToList() ?? new List<DocumentIntelligenceWarning>()
            };
    }
}
