// Stand-in for Azure.AI.DocumentIntelligence (not served here): DocumentIntelligenceClient and
// DocumentIntelligenceAdministrationClient. Each call sends the REST request (api-version 2024-11-30) to the
// configured endpoint through Azure.Core's HttpPipeline and reads the JSON answer into the models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Core.Pipeline;

namespace Azure.AI.DocumentIntelligence
{
    public partial class DocumentIntelligenceClientOptions : ClientOptions
    {
        public string ApiVersion { get; set; } = "2024-11-30";
    }

    public partial class AnalyzeDocumentOptions
    {
        public AnalyzeDocumentOptions(string modelId, Uri uriSource) { ModelId = modelId ?? throw new ArgumentNullException(nameof(modelId)); UriSource = uriSource; }
        public AnalyzeDocumentOptions(string modelId, BinaryData bytesSource) { ModelId = modelId ?? throw new ArgumentNullException(nameof(modelId)); BytesSource = bytesSource; }
        public string ModelId { get; }
        public Uri UriSource { get; }
        public BinaryData BytesSource { get; }
        public string Pages { get; set; }
        public string Locale { get; set; }
        public IList<DocumentAnalysisFeature> Features { get; } = new List<DocumentAnalysisFeature>();
        public IList<string> QueryFields { get; } = new List<string>();
        public IList<AnalyzeOutputOption> Output { get; } = new List<AnalyzeOutputOption>();
    }

    public partial class ClassifyDocumentOptions
    {
        public ClassifyDocumentOptions(string classifierId, Uri uriSource) { ClassifierId = classifierId ?? throw new ArgumentNullException(nameof(classifierId)); UriSource = uriSource; }
        public ClassifyDocumentOptions(string classifierId, BinaryData bytesSource) { ClassifierId = classifierId ?? throw new ArgumentNullException(nameof(classifierId)); BytesSource = bytesSource; }
        public string ClassifierId { get; }
        public Uri UriSource { get; }
        public BinaryData BytesSource { get; }
        public string Pages { get; set; }
    }

    /// <summary>Puts the resource key into the Ocp-Apim-Subscription-Key header of each request.</summary>
    internal sealed partial class KeyHeaderPolicy : HttpPipelineSynchronousPolicy
    {
        private readonly AzureKeyCredential _credential;
        public KeyHeaderPolicy(AzureKeyCredential credential) { _credential = credential; }
        public override void OnSendingRequest(HttpMessage message) => message.Request.Headers.SetValue("Ocp-Apim-Subscription-Key", _credential.Key);
    }

    /// <summary>Shared request plumbing of both clients.</summary>
    internal sealed partial class RestCore
    {
        private readonly Uri _endpoint;
        private readonly string _apiVersion;
        public HttpPipeline Pipeline { get; }

        public RestCore(Uri endpoint, AzureKeyCredential credential, DocumentIntelligenceClientOptions options)
        {
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            if (credential == null) throw new ArgumentNullException(nameof(credential));
            options = options ?? new DocumentIntelligenceClientOptions();
            _apiVersion = options.ApiVersion;
            Pipeline = HttpPipelineBuilder.Build(options, new KeyHeaderPolicy(credential));
        }

        public Request Create(RequestMethod method, string path, IEnumerable<KeyValuePair<string, string>> query = null)
        {
            var request = Pipeline.CreateRequest();
            request.Method = method;
            var uri = new RequestUriBuilder();
            uri.Reset(_endpoint);
            uri.AppendPath("/documentintelligence", false);
            uri.AppendPath(path, false);
            uri.AppendQuery("api-version", _apiVersion, true);
            foreach (var q in query ?? Enumerable.Empty<KeyValuePair<string, string>>()) uri.AppendQuery(q.Key, q.Value, true);
            request.Uri = uri;
            request.Headers.Add("Accept", "application/json");
            return request;
        }

        public Request CreateAbsolute(RequestMethod method, string absoluteUrl)
        {
            var request = Pipeline.CreateRequest();
            request.Method = method;
            var uri = new RequestUriBuilder();
            uri.Reset(new Uri(absoluteUrl));
            request.Uri = uri;
            request.Headers.Add("Accept", "application/json");
            return request;
        }

        public async Task<Response> SendAsync(Request request, bool async, CancellationToken ct)
        {
            var response = async ? await Pipeline.SendRequestAsync(request, ct).ConfigureAwait(false) : Pipeline.SendRequest(request, ct);
            if (response.IsError || response.Status >= 400)
                throw new RequestFailedException(response.Status, ErrorMessage(response));
            return response;
        }

        private static string ErrorMessage(Response response)
        {
            try
            {
                using (var doc = JsonDocument.Parse(response.Content.ToMemory()))
                    if (J.Has(doc.RootElement, "error", out var err))
                        return $"{J.Str(err, "code")}: {J.Str(err, "message")}";
            }
            catch (Exception) { }
            return $"Service request failed with status {response.Status} {response.ReasonPhrase}.";
        }

        public static byte[] Body(JsonElementWriter write)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms)) { w.WriteStartObject(); write(w); w.WriteEndObject(); }
                return ms.ToArray();
            }
        }

        public delegate void JsonElementWriter(Utf8JsonWriter writer);
    }

    /// <summary>The long-running analyze/classify operation, polled at its Operation-Location.</summary>
    internal sealed partial class AnalyzeResultOperation : Operation<AnalyzeResult>
    {
        private readonly RestCore _core;
        private readonly string _location;
        private Response _raw;
        private AnalyzeResult _value;
        private bool _completed;

        public AnalyzeResultOperation(RestCore core, Response initial)
        {
            _core = core;
            _raw = initial;
            if (!initial.Headers.TryGetValue("Operation-Location", out _location) || string.IsNullOrEmpty(_location))
                throw new RequestFailedException(initial.Status, "The service answered without an Operation-Location header.");
            var path = new Uri(_location).AbsolutePath.TrimEnd('/');
            Id = path.Substring(path.LastIndexOf('/') + 1);
        }

        public override string Id { get; }
        public override bool HasCompleted => _completed;
        public override bool HasValue => _value != null;
        public override AnalyzeResult Value => _value ?? throw new InvalidOperationException("The operation has not completed yet.");
        public override Response GetRawResponse() => _raw;
        public override Response UpdateStatus(CancellationToken cancellationToken = default) => UpdateAsync(false, cancellationToken).GetAwaiter().GetResult();
        public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new ValueTask<Response>(UpdateAsync(true, cancellationToken));

        private async Task<Response> UpdateAsync(bool async, CancellationToken ct)
        {
            if (_completed) return _raw;
            _raw = await _core.SendAsync(_core.CreateAbsolute(RequestMethod.Get, _location), async, ct).ConfigureAwait(false);
            using (var doc = JsonDocument.Parse(_raw.Content.ToMemory()))
            {
                var root = doc.RootElement;
                var status = J.Str(root, "status");
                if (status == "succeeded")
                {
                    _value = J.Has(root, "analyzeResult", out var r) ? AnalyzeResult.FromJson(r) : new AnalyzeResult();
                    _completed = true;
                }
                else if (status == "failed" || status == "canceled")
                {
                    _completed = true;
                    var msg = J.Has(root, "error", out var err) ? $"{J.Str(err, "code")}: {J.Str(err, "message")}" : $"The operation {status}.";
                    // As for failed requests, the error code of a failed or canceled operation
                    // reaches the caller only inside the message, with ErrorCode left null, unlike
                    // the library.
                    throw new RequestFailedException(_raw.Status, msg);
                }
            }
            return _raw;
        }

        public async Task<Operation<AnalyzeResult>> WaitIfAsked(WaitUntil waitUntil, bool async, CancellationToken ct)
        {
            if (waitUntil != WaitUntil.Completed) return this;
            while (!_completed)
            {
                await UpdateAsync(async, ct).ConfigureAwait(false);
                if (_completed) break;
                var delay = TimeSpan.FromSeconds(1);
                if (_raw.Headers.TryGetValue("Retry-After", out var ra) && int.TryParse(ra, out var secs)) delay = TimeSpan.FromSeconds(secs);
                if (async) await Task.Delay(delay, ct).ConfigureAwait(false); else Thread.Sleep(delay);
            }
            return this;
        }
    }

    public partial class DocumentIntelligenceClient
    {
        private readonly RestCore _core;

        protected DocumentIntelligenceClient() { }
        public DocumentIntelligenceClient(Uri endpoint, AzureKeyCredential credential) : this(endpoint, credential, new DocumentIntelligenceClientOptions()) { }
        public DocumentIntelligenceClient(Uri endpoint, AzureKeyCredential credential, DocumentIntelligenceClientOptions options) { _core = new RestCore(endpoint, credential, options); }

        public virtual HttpPipeline Pipeline => _core.Pipeline;

        public virtual Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(WaitUntil waitUntil, AnalyzeDocumentOptions options, CancellationToken cancellationToken = default)
            => AnalyzeAsync(waitUntil, options, true, cancellationToken);

        public virtual Operation<AnalyzeResult> AnalyzeDocument(WaitUntil waitUntil, AnalyzeDocumentOptions options, CancellationToken cancellationToken = default)
            => AnalyzeAsync(waitUntil, options, false, cancellationToken).GetAwaiter().GetResult();

        public virtual Task<Operation<AnalyzeResult>> ClassifyDocumentAsync(WaitUntil waitUntil, ClassifyDocumentOptions options, CancellationToken cancellationToken = default)
            => ClassifyAsync(waitUntil, options, true, cancellationToken);

        public virtual Operation<AnalyzeResult> ClassifyDocument(WaitUntil waitUntil, ClassifyDocumentOptions options, CancellationToken cancellationToken = default)
            => ClassifyAsync(waitUntil, options, false, cancellationToken).GetAwaiter().GetResult();

        /// <summary>The searchable PDF the service produced for a finished analysis (output option Pdf).</summary>
        public virtual async Task<Response<BinaryData>> GetAnalyzeResultPdfAsync(string modelId, string resultId, CancellationToken cancellationToken = default)
        {
            var request = _core.Create(RequestMethod.Get, $"/documentModels/{Uri.EscapeDataString(modelId)}/analyzeResults/{Uri.EscapeDataString(resultId)}/pdf");
            request.Headers.SetValue("Accept", "application/pdf");
            var response = await _core.SendAsync(request, true, cancellationToken).ConfigureAwait(false);
            return Response.FromValue(response.Content, response);
        }

        public virtual Response<BinaryData> GetAnalyzeResultPdf(string modelId, string resultId, CancellationToken cancellationToken = default)
            => GetAnalyzeResultPdfAsync(modelId, resultId, cancellationToken).GetAwaiter().GetResult();

        private async Task<Operation<AnalyzeResult>> AnalyzeAsync(WaitUntil waitUntil, AnalyzeDocumentOptions options, bool async, CancellationToken ct)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            var query = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrWhiteSpace(options.Pages)) query.Add(new KeyValuePair<string, string>("pages", options.Pages));
            if (!string.IsNullOrWhiteSpace(options.Locale)) query.Add(new KeyValuePair<string, string>("locale", options.Locale));
            if (options.Features.Count > 0) query.Add(new KeyValuePair<string, string>("features", string.Join(",", options.Features.Distinct().Select(f => WireNames.Of(f)))));
            if (options.QueryFields.Count > 0) query.Add(new KeyValuePair<string, string>("queryFields", string.Join(",", options.QueryFields)));
            if (options.Output.Count > 0) query.Add(new KeyValuePair<string, string>("output", string.Join(",", options.Output.Distinct().Select(o => WireNames.Of(o)))));
            var request = _core.Create(RequestMethod.Post, $"/documentModels/{Uri.EscapeDataString(options.ModelId)}:analyze", query);
            request.Headers.Add("Content-Type", "application/json");
            request.Content = RequestContent.Create(Source(options.BytesSource, options.UriSource));
            var operation = new AnalyzeResultOperation(_core, await _core.SendAsync(request, async, ct).ConfigureAwait(false));
            return await operation.WaitIfAsked(waitUntil, async, ct).ConfigureAwait(false);
        }

        private async Task<Operation<AnalyzeResult>> ClassifyAsync(WaitUntil waitUntil, ClassifyDocumentOptions options, bool async, CancellationToken ct)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            var query = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrWhiteSpace(options.Pages)) query.Add(new KeyValuePair<string, string>("pages", options.Pages));
            var request = _core.Create(RequestMethod.Post, $"/documentClassifiers/{Uri.EscapeDataString(options.ClassifierId)}:analyze", query);
            request.Headers.Add("Content-Type", "application/json");
            request.Content = RequestContent.Create(Source(options.BytesSource, options.UriSource));
            var operation = new AnalyzeResultOperation(_core, await _core.SendAsync(request, async, ct).ConfigureAwait(false));
            return await operation.WaitIfAsked(waitUntil, async, ct).ConfigureAwait(false);
        }

        private static byte[] Source(BinaryData bytes, Uri uri) => RestCore.Body(w =>
        {
            if (bytes != null) w.WriteString("base64Source", Convert.ToBase64String(bytes.ToArray()));
            else if (uri != null) w.WriteString("urlSource", uri.AbsoluteUri);
            else throw new ArgumentException("The options carry neither bytes nor a URI of the document.");
        });
    }

    public partial class DocumentIntelligenceAdministrationClient
    {
        private readonly RestCore _core;

        protected DocumentIntelligenceAdministrationClient() { }
        public DocumentIntelligenceAdministrationClient(Uri endpoint, AzureKeyCredential credential) : this(endpoint, credential, new DocumentIntelligenceClientOptions()) { }
        public DocumentIntelligenceAdministrationClient(Uri endpoint, AzureKeyCredential credential, DocumentIntelligenceClientOptions options) { _core = new RestCore(endpoint, credential, options); }

        /// <summary>Every custom classifier of the resource, page after page (follows nextLink).</summary>
        public virtual Pageable<DocumentClassifierDetails> GetClassifiers(CancellationToken cancellationToken = default)
            => Pageable<DocumentClassifierDetails>.FromPages(Pages("/documentClassifiers", DocumentClassifierDetails.FromJson, cancellationToken));

        /// <summary>Every model (prebuilt and custom) of the resource.</summary>
        public virtual Pageable<DocumentModelDetails> GetModels(CancellationToken cancellationToken = default)
            => Pageable<DocumentModelDetails>.FromPages(Pages("/documentModels", DocumentModelDetails.FromJson, cancellationToken));

        public virtual Response<DocumentClassifierDetails> GetClassifier(string classifierId, CancellationToken cancellationToken = default)
            => Single($"/documentClassifiers/{Uri.EscapeDataString(classifierId)}", DocumentClassifierDetails.FromJson, cancellationToken);

        public virtual Response<DocumentModelDetails> GetModel(string modelId, CancellationToken cancellationToken = default)
            => Single($"/documentModels/{Uri.EscapeDataString(modelId)}", DocumentModelDetails.FromJson, cancellationToken);

        private Response<T> Single<T>(string path, Func<JsonElement, T> read, CancellationToken ct)
        {
            var response = _core.SendAsync(_core.Create(RequestMethod.Get, path), false, ct).GetAwaiter().GetResult();
            using (var doc = JsonDocument.Parse(response.Content.ToMemory()))
                return Response.FromValue(read(doc.RootElement), response);
        }

        private IEnumerable<Page<T>> Pages<T>(string path, Func<JsonElement, T> read, CancellationToken ct)
        {
            var request = _core.Create(RequestMethod.Get, path);
            while (request != null)
            {
                var response = _core.SendAsync(request, false, ct).GetAwaiter().GetResult();
                List<T> items;
                string next;
                using (var doc = JsonDocument.Parse(response.Content.ToMemory()))
                {
                    items = J.List(doc.RootElement, "value", read).ToList();
                    next = J.Str(doc.RootElement, "nextLink");
                }
                yield return Page<T>.FromValues(items, next, response);
                request = string.IsNullOrEmpty(next) ? null : _core.CreateAbsolute(RequestMethod.Get, next);
            }
        }
    }
}
