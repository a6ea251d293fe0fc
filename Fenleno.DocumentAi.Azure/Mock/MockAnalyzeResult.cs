/*
 * Builds a fixed, fully populated Azure Document Intelligence AnalyzeResult in memory through
 * DocumentIntelligenceModelFactory, so code that reads analysis results can run without calling
 * the service. One static method assembles a single AnalyzedDocument. Its field dictionary holds
 * scalar fields whose labels and values come from MockConstants, literal specialized fields, a
 * list, a dictionary, a list of five item dictionaries, and one string field for each
 * caller-supplied input term. Layout data is attached beside that document: one page, paragraph,
 * table, figure, section, key-value pair, style, language and warning. Every call builds new
 * objects and keeps no state, so results from separate calls share nothing.
 */
using Azure.AI.DocumentIntelligence;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.DocumentAi.Mock;

namespace Fenleno.DocumentAi.Azure.Mock
{
    /// <summary>
    /// Has no fields or instance members, so its only use is the static CreateAnalyzeResult call.
    /// </summary>
    public class MockAnalyzeResult
    {
        /// <summary>
        /// Returns a new result on each call. inputTerms may be null or omitted, and is then
        /// treated as empty. Each term adds a string field whose key and value are both its Label,
        /// with confidence 1. A caller can tell those fields from the built-in ones by that
        /// confidence, since every built-in field sits between 0.80 and 0.98.
        /// </summary>
        public static AnalyzeResult CreateAnalyzeResult(IEnumerable<AiInputTerm> inputTerms = null)
        {
            // Create a span for the mock document
            var documentSpans = new List<DocumentSpan>
        {
            DocumentIntelligenceModelFactory.DocumentSpan(0, 105)
        };

            // Create mock fields for the document (comprehensive set including minimum required)
            var mockFields = new Dictionary<string, DocumentField>();

            // Basic data types - Using string as the main content type
            mockFields.Add(MockConstants.StringLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.String,
                valueString: MockConstants.String,
                confidence: 0.98f
            ));

            // Date/Time fields
            mockFields.Add(MockConstants.DateTimeLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Date,
                valueDate: MockConstants.DateTime,
                confidence: 0.95f
            ));

            // Numeric fields
            mockFields.Add(MockConstants.LongLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Int64,
                valueInt64: MockConstants.Long,
                confidence: 0.91f
            ));

            // Reuses the TimeOfDay of MockConstants.DateTime, so this time field always agrees
            // with the time part of the date field above. Changing that constant moves both fields
            // together.
            mockFields.Add(MockConstants.TimeLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Time,
                valueTime: MockConstants.DateTime.TimeOfDay,
                confidence: 0.94f
            ));

            // Like the string, date and integer fields before it, this field takes its key and
            // value from MockConstants, so tests can compare against those constants rather than
            // literals.
            mockFields.Add(MockConstants.DoubleLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Double,
                valueDouble: MockConstants.Double,
                confidence: 0.92f
            ));

            // This boolean field has the lowest confidence among the scalar fields, 0.81, which
            // gives tests a low-confidence value to exercise against the 0.98 string field.
            mockFields.Add(MockConstants.BooleanLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Boolean,
                valueBoolean: MockConstants.Boolean,
                confidence: 0.81f
            ));

            // From here on the keys and values are literals, not MockConstants. The phone number
            // travels in valueString, tagged with the PhoneNumber type, so a reader must check
            // Type to tell it from a plain string.
            mockFields.Add("PhoneNumberValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.PhoneNumber,
                valueString: "+1234567890",
                confidence: 0.93f
            ));

            // The selection mark is always Selected. A test that needs the unselected state has to
            // change this enum value.
            mockFields.Add("SelectionMarkValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.SelectionMark,
                valueSelectionMark: DocumentSelectionMarkState.Selected,
                confidence: 0.90f
            ));

            // The "US" code matches the countryRegion given inside the address field further down,
            // so both places describe the same country.
            mockFields.Add("CountryRegionValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.CountryRegion,
                valueCountryRegion: "US",
                confidence: 0.89f
            ));

            // The signature state is the Signed enum value. It carries no text content.
            mockFields.Add("SignatureValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Signature,
                valueSignature: DocumentSignatureType.Signed,
                confidence: 0.88f
            ));

            // List field
            mockFields.Add("__LIST__" + MockConstants.ListLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.List,
                valueList: new List<DocumentField>
                {
                    DocumentIntelligenceModelFactory.DocumentField(
                        type: DocumentFieldType.String,
                        valueString: MockConstants.FirstValue,
                        confidence: 0.87f
                    ),
                    DocumentIntelligenceModelFactory.DocumentField(
                        type: DocumentFieldType.String,
                        valueString: MockConstants.SecondValue,
                        confidence: 0.86f
                    )
                },
                confidence: 0.87f
            ));

            // Dictionary field
            mockFields.Add("__DICT__" + MockConstants.ObjectLabel, DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Dictionary,
                valueDictionary: DocumentIntelligenceModelFactory.DocumentFieldDictionary(new Dictionary<string, DocumentField>
                {
                    { MockConstants.ObjectFirstKey, DocumentIntelligenceModelFactory.DocumentField(
                        type: DocumentFieldType.String,
                        valueString: MockConstants.ObjectFirstValue,
                        confidence: 0.85f
                    )},
                    { MockConstants.ObjectSecondKey, DocumentIntelligenceModelFactory.DocumentField(
                        type: DocumentFieldType.String,
                        valueString: MockConstants.ObjectSecondValue,
                        confidence: 0.84f
                    )}
                }),
                confidence: 0.85f
            ));

            // List of dictionaries
            var itemDicts = new List<DocumentField>();
            // Each of the five list items is a dictionary with exactly two keys, Description and
            // Amount. Amounts rise from 19.99 to 59.99 in steps of 10, all in GBP with no symbol,
            // so summing them gives 199.95.
            var item1 = new Dictionary<string, DocumentField>();
            // The Description text "ItemN" matches the item's 1-based position in the list, which
            // lets a test check that order is kept.
            item1.Add("Description", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.String,
                valueString: "Item1",
                confidence: 0.803f
            ));
            // CurrencyValue takes amount, symbol and code in that order. Here the symbol is null
            // and only the code "GBP" is set, unlike the "$"/"USD" field later, which sets both.
            item1.Add("Amount", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Currency,
                valueCurrency: DocumentIntelligenceModelFactory.CurrencyValue(19.99, null, "GBP"),
                confidence: 0.879f
            ));
            // The plain Dictionary is wrapped in a DocumentFieldDictionary because that type is
            // what the valueDictionary argument of DocumentField expects.
            var dict1 = DocumentIntelligenceModelFactory.DocumentFieldDictionary(item1);
            // The outer field has its own confidence, 0.856, separate from the inner 0.803 and
            // 0.879. A reader has to choose which level of confidence it uses.
            itemDicts.Add(DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Dictionary,
                valueDictionary: dict1,
                confidence: 0.856f
            ));
            // The second item follows the same two-key pattern, with amount 29.99 and its own
            // confidences.
            var item2 = new Dictionary<string, DocumentField>();
            // This Description holds "Item2", matching the item's position in the list.
            item2.Add("Description", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.String,
                valueString: "Item2",
                confidence: 0.852f
            ));
            // This Amount is 29.99 GBP, 10 more than the first item's amount.
            item2.Add("Amount", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Currency,
                valueCurrency: DocumentIntelligenceModelFactory.CurrencyValue(29.99, null, "GBP"),
                confidence: 0.870f
            ));
            // The wrapping step is the same as for the first item.
            var dict2 = DocumentIntelligenceModelFactory.DocumentFieldDictionary(item2);
            // The item-level confidence is 0.878, higher than either of this item's inner
            // confidences, 0.852 and 0.870.
            itemDicts.Add(DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Dictionary,
                valueDictionary: dict2,
                confidence: 0.878f
            ));
            // Further entries with different amounts
            var item3 = new Dictionary<string, DocumentField>();
            // The third item's Description holds "Item3".
            item3.Add("Description", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.String,
                valueString: "Item3",
                confidence: 0.802f
            ));
            // This Amount is 39.99 GBP. The running sum over items one to three is 89.97.
            item3.Add("Amount", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Currency,
                valueCurrency: DocumentIntelligenceModelFactory.CurrencyValue(39.99, null, "GBP"),
                confidence: 0.861f
            ));
            // The wrapping step is the same as for the earlier items.
            var dict3 = DocumentIntelligenceModelFactory.DocumentFieldDictionary(item3);
            // This item's outer confidence, 0.824, is the lowest of the five items.
            itemDicts.Add(DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Dictionary,
                valueDictionary: dict3,
                confidence: 0.824f
            ));
            // The fourth item follows the same pattern as the others.
            var item4 = new Dictionary<string, DocumentField>();
            // This Description holds "Item4". At 0.784 it has the lowest inner confidence in the
            // list.
            item4.Add("Description", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.String,
                valueString: "Item4",
                confidence: 0.784f
            ));
            // This Amount is 49.99 GBP. It has the highest inner confidence in the list, 0.934.
            item4.Add("Amount", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Currency,
                valueCurrency: DocumentIntelligenceModelFactory.CurrencyValue(49.99, null, "GBP"),
                confidence: 0.934f
            ));
            // The wrapping step is the same as for the earlier items.
            var dict4 = DocumentIntelligenceModelFactory.DocumentFieldDictionary(item4);
            // This field adds the fourth entry to itemDicts.
            itemDicts.Add(DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Dictionary,
                valueDictionary: dict4,
                confidence: 0.871f
            ));
            // The fifth item is the last entry, added before the list is stored under
            // "__LIST__Items".
            var item5 = new Dictionary<string, DocumentField>();
            // This Description holds "Item5".
            item5.Add("Description", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.String,
                valueString: "Item5",
                confidence: 0.853f
            ));
            // This Amount is 59.99 GBP, which brings the total of all five amounts to 199.95.
            item5.Add("Amount", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Currency,
                valueCurrency: DocumentIntelligenceModelFactory.CurrencyValue(59.99, null, "GBP"),
                confidence: 0.923f
            ));
            // The wrapping step is the same as for the earlier items.
            var dict5 = DocumentIntelligenceModelFactory.DocumentFieldDictionary(item5);
            // Here the outer confidence equals the inner Amount confidence, 0.923. After this call
            // itemDicts holds five entries, in the order they were added.
            itemDicts.Add(DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Dictionary,
                valueDictionary: dict5,
                confidence: 0.923f
            ));
            // Add list of dictionaries as a field: __LIST__Items
            mockFields.Add("__LIST__Items", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.List,
                valueList: itemDicts,
                confidence: 0.85f
            ));

            // Specialized currency
            mockFields.Add("CurrencyValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Currency,
                valueCurrency: DocumentIntelligenceModelFactory.CurrencyValue(99.99, "$", "USD"),
                confidence: 0.83f
            ));

            // Specialized address
            mockFields.Add("AddressValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.Address,
                valueAddress: DocumentIntelligenceModelFactory.AddressValue(
                    houseNumber: "123F",
                    poBox: "PO123",
                    road: "Main",
                    city: "New York",
                    state: "NY",
                    postalCode: null,
                    countryRegion: "US",
                    streetAddress: "123 Main St",
                    suburb: null,
                    houseName: "Downtown",
                    locality: "Manhattan",
                    neighborhood: "Chelsea",
                    unit: "Apt 4B",
                    level: "5F"
                ),
                confidence: 0.82f
            ));

            // Selection group
            mockFields.Add("SelectionGroupValue", DocumentIntelligenceModelFactory.DocumentField(
                type: DocumentFieldType.SelectionGroup,
                valueSelectionGroup: new[] { "GroupA" },
                confidence: 0.80f
            ));


            // Add input term fields
            foreach (var field in inputTerms ?? Enumerable.Empty<AiInputTerm>())
            {
                // Dictionary.Add throws ArgumentException if a key is already present. So a term
                // whose Label equals a built-in key, such as "CurrencyValue" or a MockConstants
                // label, or a Label repeated within inputTerms, makes the whole call fail. No
                // result is returned in that case.
                mockFields.Add(
                    field.Label,
                    DocumentIntelligenceModelFactory.DocumentField(type: DocumentFieldType.String, valueString: field.Label, confidence: 1f)
                );
            }

            // Create mock pages
            var pages = new List<DocumentPage> {
            DocumentIntelligenceModelFactory.DocumentPage(
                pageNumber: 1,
                width: 8.5f,
                height: 11,
                unit: LengthUnit.Inch,
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 100) },
                lines: new List<DocumentLine> {
                    DocumentIntelligenceModelFactory.DocumentLine(content: "Sample line content", polygon:new List<float> { 0,0, 8,0, 8,1, 0,1}, spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 20) })
                }
            )
        };

            // Create mock paragraphs
            var paragraphs = new List<DocumentParagraph>
        {
            DocumentIntelligenceModelFactory.DocumentParagraph(
                role: null,
                content: "Sample paragraph content",
                boundingRegions: null,
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 50) }
            )
        };

            // Create mock tables
            var tables = new List<DocumentTable>
        {
            DocumentIntelligenceModelFactory.DocumentTable(
                rowCount: 2,
                columnCount: 2,
                cells: new List<DocumentTableCell>
                {
                    DocumentIntelligenceModelFactory.DocumentTableCell(
                        kind: DocumentTableCellKind.Content,
                        rowIndex: 0,
                        columnIndex: 0,
                        content: "Cell 1",
                        spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 6) }
                    ),
                    DocumentIntelligenceModelFactory.DocumentTableCell(
                        kind: DocumentTableCellKind.Content,
                        rowIndex: 0,
                        columnIndex: 1,
                        content: "Cell 2",
                        spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(7, 13) }
                    ),
                    DocumentIntelligenceModelFactory.DocumentTableCell(
                        kind: DocumentTableCellKind.Content,
                        rowIndex: 1,
                        columnIndex: 0,
                        content: "Cell 3",
                        spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(14, 20) }
                    ),
                    DocumentIntelligenceModelFactory.DocumentTableCell(
                        kind: DocumentTableCellKind.Content,
                        rowIndex: 1,
                        columnIndex: 1,
                        content: "Cell 4",
                        spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(21, 27) }
                    )
                },
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 27) }
            )
        };

            // Create mock figures
            var figures = new List<DocumentFigure>
        {
            DocumentIntelligenceModelFactory.DocumentFigure(
                caption: DocumentIntelligenceModelFactory.DocumentCaption(
                    content: "Sample figure caption"
                ),
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 10) }
            )
        };

            // Create mock sections
            var sections = new List<DocumentSection>
        {
            DocumentIntelligenceModelFactory.DocumentSection(
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 30) }
            )
        };

            // Create mock key-value pairs
            var keyValuePairs = new List<DocumentKeyValuePair>
        {
            DocumentIntelligenceModelFactory.DocumentKeyValuePair(
                key: DocumentIntelligenceModelFactory.DocumentKeyValueElement("Key"),
                value: DocumentIntelligenceModelFactory.DocumentKeyValueElement("Value"),
                confidence: 0.97f
            )
        };

            // Create mock styles
            var styles = new List<DocumentStyle>
        {
            DocumentIntelligenceModelFactory.DocumentStyle(
                similarFontFamily: "Arial",
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 15) },
                confidence: 0.95f
            )
        };

            // Create mock languages
            var languages = new List<DocumentLanguage>
        {
            DocumentIntelligenceModelFactory.DocumentLanguage(
                locale: "en-US",
                spans: new List<DocumentSpan> { DocumentIntelligenceModelFactory.DocumentSpan(0, 100) },
                confidence: 0.99f
            )
        };

            // Create mock warnings
            var warnings = new List<DocumentIntelligenceWarning>
        {
            DocumentIntelligenceModelFactory.DocumentIntelligenceWarning(
                code: "MockWarning",
                message: "This is a mock warning message."
            )
        };

            // Create the AnalyzedDocument
            var analyzedDocument = DocumentIntelligenceModelFactory.AnalyzedDocument(
                docType: MockConstants.ClassName,
                boundingRegions: null,
                spans: documentSpans,
                fields: DocumentIntelligenceModelFactory.DocumentFieldDictionary(mockFields),
                confidence: 0.99f
            );

            // The result always carries exactly one analyzed document. Its docType is
            // MockConstants.ClassName, and its fields are all the entries gathered above,
            // including the input terms.
            var aiDocumentModels = new List<AnalyzedDocument> { analyzedDocument };

            // Content is passed as null, so the result supplies span offsets and lengths but no
            // full text to slice them from. Modelid is the fixed string "mock-model". Each layout
            // collection holds a single entry, except the table, which has four cells in a 2×2
            // grid.
            return DocumentIntelligenceModelFactory.AnalyzeResult(
                modelId: "mock-model",
                content: null,
                paragraphs: paragraphs,
                tables: tables,
                figures: figures,
                sections: sections,
                documents: aiDocumentModels,
                pages: pages,
                keyValuePairs: keyValuePairs,
                styles: styles,
                languages: languages,
                warnings: warnings
            );
        }
    }
}
