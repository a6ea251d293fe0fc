// Document AI (Fenleno.DocumentAi/Fenleno.DocumentAi.Azure/Fenleno.DocumentAi.MicrosoftFoundry): text extraction through Fenleno.DocumentAi's extractor factory; classification and extraction on
// Fenleno.DocumentAi.Azure's Azure service at a local receiver and on Fenleno.DocumentAi.MicrosoftFoundry's own mock service, built directly (the licence never enables them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Fenleno.DocumentAi;
using Fenleno.DocumentAi.TextExtractor;
using Fenleno.DocumentAi.Azure;
using Newtonsoft.Json.Linq;
using Fenleno.DocumentAi.MicrosoftFoundry.Mock;
using Xunit;
using DiFactory = Azure.AI.DocumentIntelligence.DocumentIntelligenceModelFactory;
using DocumentFieldType = Azure.AI.DocumentIntelligence.DocumentFieldType;

namespace Fenleno.ExtensionKit.Tests;

// The Foundry mock adds requested terms to its shared canned answer, so these and DocAiJobTests run one after the other.
[Collection("VaultHost")]
public class DocumentAiTests
{
    /// <summary>
    /// Each text becomes its own Aspose.Pdf page holding one TextFragment, and the document is
    /// returned as bytes, never written to disk.
    /// </summary>
    static byte[] Pdf(params string[] pages)
    {
        var doc = new Aspose.Pdf.Document();
        foreach (var text in pages)
            doc.Pages.Add().Paragraphs.Add(new Aspose.Pdf.Text.TextFragment(text));
        // The stream is disposed when the method ends, after ToArray has copied its contents.
        using var ms = new MemoryStream();
        doc.Save(ms);
        return ms.ToArray();
    }

    static readonly byte[] Txt = Encoding.UTF8.GetBytes("Purchase order PO-77\nSupplier: Fabrikam\n");

    [Fact]
    public void Factory_ExtractsPdfAndTextFiles()
    {
        var service = TextExtractionServiceFactory.CreateDefault();
        // The out text holds the extracted text when the call returns true.
        Assert.True(service.TryExtractText(Pdf("INVOICE INV-1001", "Payment due"), "pdf", out string pdfText));
        Assert.Contains("INV-1001", pdfText);
        Assert.Contains("Payment due", pdfText);
        Assert.True(service.TryExtractText(Txt, "txt", out string txtText));
        Assert.Contains("Supplier: Fabrikam", txtText);
    }

    [Fact]
    public void Pdf_PageSpecificationSelectsPages_InvalidSpecTakesAll()
    {
        var service = TextExtractionServiceFactory.CreateDefault();
        var pdf = Pdf("FIRST PAGE", "SECOND PAGE", "THIRD PAGE");
        // The spec "2-3" reads pages 2 and 3, so the first page's text is missing.
        Assert.True(service.TryExtractText(pdf, "pdf", out string some, "2-3"));
        Assert.DoesNotContain("FIRST", some);
        Assert.Contains("SECOND", some);
        Assert.Contains("THIRD", some);
        // "x;y" cannot be read as pages, and extraction falls back to every page instead of
        // failing.
        Assert.True(service.TryExtractText(pdf, "pdf", out string all, "x;y"));
        Assert.Contains("FIRST", all);
        Assert.Contains("THIRD", all);
    }

    [Fact]
    public void Extract_UnknownFormatFails_BadArgumentsThrow()
    {
        var service = TextExtractionServiceFactory.CreateDefault();
        Assert.False(service.TryExtractText(Txt, "xyz", out string text));
        // On failure the out value is an empty string, not null.
        Assert.Equal(string.Empty, text);
        Assert.Throws<ArgumentNullException>(() => service.TryExtractText(null!, "txt", out _));
        // An extension made only of white space throws, while an unknown but well-formed extension
        // returns false.
        Assert.Throws<ArgumentException>(() => service.TryExtractText(Txt, " ", out _));
    }

    // A local Azure Document Intelligence (REST API 2024-11-30) on 127.0.0.1: it lists one classifier and answers each
    // analysis from the text of the PDF it is sent: the first word is the document type, "INV-n" the invoice id and
    // the number after "Total" the invoice total.
    public sealed class AzureReceiver : IDisposable
    {
        /// <summary>
        /// Completed analyses are kept under their generated operation id until the client polls
        /// for them, and are read and written under a lock.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, JObject> _results = new Dictionary<string, JObject>();
        public string Endpoint { get; }

        public AzureReceiver()
        {
            // Binding port 0 lets the system pick a free loopback port, and the probe is stopped
            // so HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Endpoint = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Endpoint);
            _listener.Start();
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Once Dispose closes the listener, GetContext throws and the catch ends the
                // thread.
                try { ctx = _listener.GetContext(); } catch { return; }
                var path = ctx.Request.Url.AbsolutePath;
                JObject answer;
                // A POST is an analysis request: the PDF is analysed at once, and the client
                // receives 202 with an Operation-Location to poll.
                if (ctx.Request.HttpMethod == "POST")
                {
                    var id = Guid.NewGuid().ToString("N");
                    var pdf = Convert.FromBase64String((string)JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd())["base64Source"]);
                    lock (_results) _results[id] = Analyze(path, pdf);
                    ctx.Response.StatusCode = 202;
                    // The poll URL is the request path cut at its last ':', which removes the
                    // action suffix, with "/analyzeResults/<id>" appended. The later GET takes the
                    // id after the last '/' to find the stored result.
                    ctx.Response.Headers["Operation-Location"] = $"{Endpoint.TrimEnd('/')}{path.Substring(0, path.LastIndexOf(':'))}/analyzeResults/{id}";
                    answer = new JObject();
                }
                else if (path.EndsWith("/documentClassifiers"))
                    answer = JObject.Parse(@"{ ""value"": [ { ""classifierId"": ""custom-classifier-1"", ""docTypes"": { ""Invoice"": {}, ""Order"": {} } } ] }");
                else
                    lock (_results) answer = new JObject { ["status"] = "succeeded", ["analyzeResult"] = _results[path.Substring(path.LastIndexOf('/') + 1)] };
                // Every reply, including the empty object sent with 202, is written as a JSON
                // body.
                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static JObject Analyze(string path, byte[] pdf)
        {
            var absorber = new Aspose.Pdf.Text.TextAbsorber();
            new Aspose.Pdf.Document(new MemoryStream(pdf)).Pages.Accept(absorber);
            var text = absorber.Text;
            // The first word is split on spaces and line breaks, and for classification only its
            // first letter stays upper case, so "INVOICE" becomes "Invoice".
            var first = text.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
            var document = path.Contains("/documentClassifiers/")
                ? new JObject { ["docType"] = first.Substring(0, 1) + first.Substring(1).ToLowerInvariant(), ["confidence"] = 0.9 }
                : new JObject { ["docType"] = "invoice", ["fields"] = new JObject
                {
                    ["InvoiceId"] = new JObject { ["type"] = "string", ["valueString"] = Regex.Match(text, @"INV-\d+").Value, ["confidence"] = 0.95 },
                    ["InvoiceTotal"] = new JObject { ["type"] = "currency", ["confidence"] = 0.9,
                        ["valueCurrency"] = new JObject { ["amount"] = double.Parse(Regex.Match(text, @"Total\s+([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture) } },
                } };
            // Each result carries the full text as content and one document.
            return new JObject { ["content"] = text, ["documents"] = new JArray(document) };
        }

        /// <summary>
        /// Closing the listener also ends the Serve loop.
        /// </summary>
        public void Dispose() => _listener.Close();
    }

    [Fact]
    public void Azure_ClassifiesAndExtractsTheInvoiceItIsSent()
    {
        using var receiver = new AzureReceiver();
        // The key is an arbitrary string that the local receiver never checks.
        var azure = new AzureDocumentIntelligenceService(new AzureDocumentIntelligenceServiceCredentials(receiver.Endpoint, "key"));
        var doc = new AiDocument(Pdf("INVOICE INV-2002 Total 99.50"), "invoice.pdf", "pdf");
        // The single classifier comes from the receiver's classifier list, with document types
        // Invoice and Order.
        var classifier = (ClassifierModel)Assert.Single(azure.Models[AiActionType.Classify]);
        Assert.Equal(new[] { "Invoice", "Order" }, classifier.DocumentTypes);
        var cls = Assert.Single(classifier.ClassifyDocument(doc));
        // A classification is returned as one suggestion named "__CLASS__" whose value is the
        // document type.
        Assert.Equal(("__CLASS__", "Invoice"), (cls.SuggestionName, cls.StringValue));

        var invoice = (ExtractionModel)azure.Models[AiActionType.Extract].First(m => m.ModelId == "prebuilt-invoice");
        var fields = invoice.ExtractDocumentMetadata(doc).ToDictionary(f => f.SuggestionName);
        Assert.Equal("INV-2002", fields["InvoiceId"].StringValue);
        // The currency amount is exposed as the subterm "InvoiceTotal.Amount", and "Total 99.50"
        // parses to 99.5, compared to 3 decimals.
        Assert.Equal(99.5, fields["InvoiceTotal.Amount"].GetTypedValue<double>(), 3);
    }

    [Fact]
    public void FoundryMock_ClassifiesByExamplesInOrder()
    {
        var classifier = (ClassifierModel)new MockMicrosoftFoundryService().Models[AiActionType.Classify].First();
        var examples = new[]
        {
            new AiDocument(Txt, "a.txt", "txt", classLabel: "Invoice"),
            new AiDocument(Txt, "b.txt", "txt", classLabel: "Purchase order"),
        };
        // The examples are labelled Invoice then Purchase order, and the result keeps that order
        // with falling confidence.
        var result = classifier.ClassifyDocument(new AiDocument(Txt, "order.txt", "txt"), null!, examples).ToList();
        Assert.Equal(new[] { "Invoice", "Purchase order" }, result.Select(s => s.StringValue));
        Assert.True(result[0].Confidence > result[1].Confidence);
    }

    [Fact]
    public void FoundryMock_ExtractsFromTheDocumentText()
    {
        var extractor = (ExtractionModel)new MockMicrosoftFoundryService().Models[AiActionType.Extract].First();
        var doc = new AiDocument(Pdf("INVOICE INV-1001"), "invoice.pdf", "pdf");
        // "Extract." is sent as the system instructions and comes back as the
        // "__SystemInstructions" suggestion next to the requested Supplier term.
        var result = extractor.ExtractDocumentMetadata(doc, new[] { new AiInputTerm("Supplier") }, "Extract.").ToList();
        Assert.Contains(result, s => s.SuggestionName == "__ExtractedText" && s.StringValue.Contains("INV-1001"));
        Assert.Contains(result, s => s.SuggestionName == "__SystemInstructions" && s.StringValue == "Extract.");
        Assert.Contains(result, s => s.SuggestionName == "Supplier");
    }

    [Fact]
    public void Extract_UpperCaseExtensionFindsItsExtractor()
    {
        var service = TextExtractionServiceFactory.CreateDefault();
        // Extensions are matched without regard to case, and a leading dot is accepted, as ".PDF"
        // shows.
        Assert.True(service.TryExtractText(Txt, "TXT", out string txtText));
        Assert.Contains("Supplier: Fabrikam", txtText);
        Assert.True(service.TryExtractText(Pdf("INVOICE INV-1001"), ".PDF", out string pdfText));
        Assert.Contains("INV-1001", pdfText);
    }

    [Fact]
    public void ExtractSchema_PlainLabelThenDottedLabel_NestsTheFieldUnderIt()
    {
        // Because "Vendor" comes first, "Vendor.Name" nests Name under Vendor as an object
        // property with its description and lists it as required.
        var schema = JObject.Parse(AiInputTermSchemaBuilder.BuildJsonSchemaExtract(new[] { new AiInputTerm("Vendor"), new AiInputTerm("Vendor.Name", "Legal name") }));
        var vendor = schema["properties"]["Vendor"];
        Assert.Equal("object", (string)vendor["type"]);
        Assert.Equal("Legal name", (string)vendor["properties"]["Name"]["description"]);
        Assert.Equal(new[] { "Name" }, vendor["required"].Values<string>());
    }

    [Fact]
    public void Suggestion_NumberReadFromTextWithUnits_LeavesTheValueAsItWas()
    {
        // GetTypedValue<int> reads the leading number, 12, while Value and the string form keep
        // "12 kg".
        var suggestion = AiSuggestion.Create("12 kg", 0.9, "Weight");
        Assert.Equal(12, suggestion.GetTypedValue<int>());
        Assert.Equal("12 kg", suggestion.Value);
        Assert.Equal("12 kg", suggestion.GetTypedValue<string>());
    }

    [Fact]
    public void Azure_AddressTerm_ListsAndSuggestsThePostalCode()
    {
        using var receiver = new AzureReceiver();
        var azure = new AzureDocumentIntelligenceService(new AzureDocumentIntelligenceServiceCredentials(receiver.Endpoint, "key"));
        var invoice = (ExtractionModel)azure.Models[AiActionType.Extract].First(m => m.ModelId == "prebuilt-invoice");
        Assert.Contains("VendorAddress.PostalCode", invoice.OutputTerms);
        // The address field is built locally with the Azure SDK model factory, not taken from an
        // analysis.
        var address = DiFactory.DocumentField(DocumentFieldType.Address, confidence: 0.9f,
            valueAddress: DiFactory.AddressValue(streetAddress: "1 Main St", city: "Springfield", postalCode: "12345"));
        // The address is split into suggestions named "VendorAddress.<part>", including the postal
        // code.
        var suggestions = new AzureSuggestionAdapter(invoice).ParseSuggestion(address, "VendorAddress").ToList();
        Assert.Equal("12345", Assert.Single(suggestions, s => s.SuggestionName == "VendorAddress.PostalCode").StringValue);
    }

    [Fact]
    public void Azure_ReceiptListTerms_ListTheirOwnSubfields()
    {
        using var receiver = new AzureReceiver();
        var azure = new AzureDocumentIntelligenceService(new AzureDocumentIntelligenceServiceCredentials(receiver.Endpoint, "key"));
        // List terms carry the "__LIST__" prefix, and each list has its own subfields, so IBAN
        // appears under Payments but not under Items.
        var terms = azure.Models[AiActionType.Extract].First(m => m.ModelId == "prebuilt-receipt").OutputTerms;
        Assert.Contains("__LIST__Items.Quantity", terms);
        Assert.Contains("__LIST__TaxDetails.Rate", terms);
        Assert.Contains("__LIST__Payments.IBAN", terms);
        Assert.DoesNotContain("__LIST__Items.IBAN", terms);
    }
}
