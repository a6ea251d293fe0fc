/*
 * Runs a document through an Azure Document Intelligence prebuilt model, turns the analysis into
 * AiSuggestion values, and expands term templates into flat field names. ExtractDocumentMetadata
 * blocks on CallPrebuiltModel. That method calls AnalyzeDocumentAsync and then, only if the
 * subclass lists the PDF output option, calls GetAnalyzeDocumentPdfAsync with the finished
 * operation's Id. Subclasses choose ModelId, output options and features, and these shape the
 * request. CreateOutputTerms runs CreateOutputTermsInternal twice, the second time over the
 * generic address and currency map.
 */
using Azure;
using Azure.AI.DocumentIntelligence;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenleno.DocumentAi.Azure.Models
{
    public abstract class AzurePrebuiltModel : ExtractionModel
    {
        public abstract List<AnalyzeOutputOption> SupportedOutputOptions { get; }
        public abstract List<DocumentAnalysisFeature> SupportedFeatures { get; }
        public override string ServiceKey => "AzureDocumentIntelligenceService";
        public override abstract AiModelTermSource[] SupportedPropertySources { get; }
        /// <summary>
        /// Set only by the client constructor. After the parameterless constructor it stays null,
        /// so any analysis throws, and ExtractDocumentMetadata logs the error and returns nothing.
        /// </summary>
        private readonly DocumentIntelligenceClient _documentIntelligenceClient;

        private static ILogger Logger { get; } = LogManager.GetCurrentClassLogger();


        protected AzurePrebuiltModel(DocumentIntelligenceClient documentIntelligenceClient)
        {
            _documentIntelligenceClient = documentIntelligenceClient;
        }
        protected AzurePrebuiltModel() : base()
        {

        }

        /// <summary>
        /// Expands in two passes. The first uses the model's own subterm map; the second always
        /// uses AzureTermsConstants.SubtermsDict. For example, "__ADDRESS__MerchantAddress" has no
        /// receipt key, so the first pass keeps it. The second pass turns it into "MerchantAddress"
        /// plus 13 "MerchantAddress.City"-style entries.
        /// </summary>
        public virtual string[] CreateOutputTerms(string[] termsTemplate, Dictionary<string, string[]> subtermsDict = null)
        {
            var terms = CreateOutputTermsInternal(termsTemplate, subtermsDict);
            return CreateOutputTermsInternal(terms);
        }

        public override IEnumerable<AiSuggestion> ExtractDocumentMetadata(AiDocument document, IEnumerable<AiInputTerm> aiInputTerms = null, string systemInstructions = "")
        {
            try
            {

                // GetResult blocks and rethrows the original exception rather than an
                // AggregateException, so the catch logs the real error. A null result becomes an
                // empty sequence.
                return (CallPrebuiltModel(document, aiInputTerms).GetAwaiter().GetResult()) ?? Enumerable.Empty<AiSuggestion>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error analyzing document with {ModelId}.", ModelId);
            }

            return Enumerable.Empty<AiSuggestion>();
        }

        protected async Task<IEnumerable<AiSuggestion>> CallPrebuiltModel(AiDocument aiDocument, IEnumerable<AiInputTerm> inputTerms = null)
        {

            List<AiSuggestion> result = new List<AiSuggestion>();

            var response = await AnalyzeDocumentAsync(aiDocument, inputTerms);
            if (response == null)
            {
                Logger.Warn("Document analysis operation returned null for model {ModelId}.", ModelId);
                return result;
            }

            // Suggestions come in a fixed order: the fields of every analyzed document, then the
            // key-value pairs, then the PDF. A response without documents gives an empty list, not
            // null.
            var azureSuggestionAdapter = new AzureSuggestionAdapter(this);
            result = response?.Value?.Documents?
                .SelectMany(document => document?.Fields?.SelectMany(t => azureSuggestionAdapter.ParseSuggestion(t.Value, t.Key)))?.ToList() ?? new List<AiSuggestion>();
            // A pair counts only if it has both a key and a value. Each suggestion gets the
            // value's text, the pair's confidence, and the key's text in the position the PDF
            // suggestion uses for its term name.
            result.AddRange(response?.Value?.KeyValuePairs?.Where(t => t.Key != null && t.Value != null)
                .Select(t => AiSuggestion.Create(t.Value.Content, t.Confidence, t.Key.Content))?.ToList() ?? new List<AiSuggestion>());

            // This is the same list AnalyzeDocumentAsync added to the request output, so the PDF
            // is fetched only from an operation that was asked to produce one. The PDF gets
            // confidence 1 and the name the read model lists as its output term.
            if (SupportedOutputOptions.Contains(AnalyzeOutputOption.Pdf))
            {
                var pdfBytes = await GetAnalyzeDocumentPdfAsync(response.Id);
                result.Add(AiSuggestion.Create(pdfBytes, 1, "__FILE__OcrPdf", "pdf"));
            }

            return result;
                
        }

        protected virtual async Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(AiDocument aiDocument, IEnumerable<AiInputTerm> inputTerms = null)
        {
            var analyzeOptions = new AnalyzeDocumentOptions(ModelId, BinaryData.FromBytes(aiDocument.FileContent));

            SupportedOutputOptions.ForEach(t => analyzeOptions.Output.Add(t));
            SupportedFeatures.ForEach(t => analyzeOptions.Features.Add(t));

            // Input terms go out as query fields, by Label, only when QueryFields is enabled. A
            // null list adds nothing.
            if (SupportedFeatures.Contains(DocumentAnalysisFeature.QueryFields))
                inputTerms?.ToList()?.ForEach(t => analyzeOptions.QueryFields.Add(t.Label));
            // A blank FilePages analyzes every page. Any other value is passed through as the page
            // selection.
            if (!string.IsNullOrWhiteSpace(aiDocument.FilePages))
                analyzeOptions.Pages = aiDocument.FilePages;

            // WaitUntil.Completed returns only after the long-running analysis finishes, so Value
            // and Id are ready for CallPrebuiltModel.
            return await _documentIntelligenceClient.AnalyzeDocumentAsync(WaitUntil.Completed, analyzeOptions);
        }

        protected virtual async Task<byte[]> GetAnalyzeDocumentPdfAsync(string operationId)
        {
            return (await _documentIntelligenceClient.GetAnalyzeResultPdfAsync(ModelId, operationId))?.Value.ToArray();
        }
        /// <summary>
        /// Keys match as substrings. The first matching key in dictionary order expands a term, and
        /// the break skips any other key that also matches. Terms with no match are copied
        /// unchanged. A null map falls back to AzureTermsConstants.SubtermsDict, and a null
        /// template throws.
        /// </summary>
        private string[] CreateOutputTermsInternal(string[] termsTemplate, Dictionary<string, string[]> subtermsDict = null)
        {
            var expandedTerms = new List<string>();
            if (subtermsDict == null)
            {
                subtermsDict = AzureTermsConstants.SubtermsDict;
            }

            foreach (var term in termsTemplate)
            {
                var matched = false;
                foreach (var expanded in subtermsDict.Where(subtermsTemplate => term.Contains(subtermsTemplate.Key)).Select(subtermsTemplate => ExpandSubterms(term, subtermsTemplate.Key, subtermsTemplate.Value)))
                {
                    expandedTerms.AddRange(expanded);
                    matched = true; // mark as matched to avoid adding the term twice
                    break;
                }
                if (!matched)
                {
                    expandedTerms.Add(term);
                }
            }

            return expandedTerms.ToArray();
        }

        /// <summary>
        /// Removes the key wherever it occurs, then returns the bare name and one dotted name per
        /// subterm in array order. For example, "__CURRENCY__Total" gives "Total", "Total.Amount",
        /// "Total.CurrencySymbol" and "Total.CurrencyCode".
        /// </summary>
        protected string[] ExpandSubterms(string subtermTemplate, string subtermPrefix, string[] subterms)
        {
            var expandedList = new List<string>();
            var subtermSanitized = subtermTemplate.Replace(subtermPrefix, string.Empty);
            expandedList.Add(subtermSanitized);
            expandedList.AddRange(subterms.Select(subterm => subtermSanitized + "." + subterm));

            return expandedList?.ToArray();
        }
    }
}
