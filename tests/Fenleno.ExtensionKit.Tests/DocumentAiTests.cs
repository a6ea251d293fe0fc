// Document AI (035/036/037): text extraction through 035's extractor factory, and classification and
// extraction on the parts' own mock services, built directly (the licence never enables them).
using System;
using System.IO;
using System.Linq;
using System.Text;
using Fenleno.DocumentAi;
using Fenleno.DocumentAi.TextExtractor;
using Fenleno.DocumentAi.Azure.Mock;
using Fenleno.DocumentAi.MicrosoftFoundry.Mock;
using Xunit;

namespace Fenleno.ExtensionKit.Tests;

public class DocumentAiTests
{
    static byte[] Pdf(params string[] pages)
    {
        var doc = new Aspose.Pdf.Document();
        foreach (var text in pages)
            doc.Pages.Add().Paragraphs.Add(new Aspose.Pdf.Text.TextFragment(text));
        using var ms = new MemoryStream();
        doc.Save(ms);
        return ms.ToArray();
    }

    static readonly byte[] Txt = Encoding.UTF8.GetBytes("Purchase order PO-77\nSupplier: Fabrikam\n");

    [Fact]
    public void Factory_ExtractsPdfAndTextFiles()
    {
        var service = TextExtractionServiceFactory.CreateDefault();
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
        Assert.True(service.TryExtractText(pdf, "pdf", out string some, "2-3"));
        Assert.DoesNotContain("FIRST", some);
        Assert.Contains("SECOND", some);
        Assert.Contains("THIRD", some);
        Assert.True(service.TryExtractText(pdf, "pdf", out string all, "x;y"));
        Assert.Contains("FIRST", all);
        Assert.Contains("THIRD", all);
    }

    [Fact]
    public void Extract_UnknownFormatFails_BadArgumentsThrow()
    {
        var service = TextExtractionServiceFactory.CreateDefault();
        Assert.False(service.TryExtractText(Txt, "xyz", out string text));
        Assert.Equal(string.Empty, text);
        Assert.Throws<ArgumentNullException>(() => service.TryExtractText(null!, "txt", out _));
        Assert.Throws<ArgumentException>(() => service.TryExtractText(Txt, " ", out _));
    }

    [Fact]
    public void AzureMock_ClassifiesAndExtractsInvoice()
    {
        var azure = new MockAzureDocumentIntelligenceService();
        var doc = new AiDocument(Pdf("INVOICE INV-1001"), "invoice.pdf", "pdf");
        var classifier = (ClassifierModel)azure.Models[AiActionType.Classify].First();
        var cls = Assert.Single(classifier.ClassifyDocument(doc));
        Assert.Equal("__CLASS__", cls.SuggestionName);
        Assert.False(string.IsNullOrEmpty(cls.StringValue));

        var invoice = (ExtractionModel)azure.Models[AiActionType.Extract].First(m => m.ModelId == "prebuilt-invoice");
        var fields = invoice.ExtractDocumentMetadata(doc, new[] { new AiInputTerm("VendorName") }).ToList();
        Assert.NotEmpty(fields);
        Assert.All(fields, f => Assert.InRange(f.Confidence, 0.0, 1.0));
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
        var result = classifier.ClassifyDocument(new AiDocument(Txt, "order.txt", "txt"), null!, examples).ToList();
        Assert.Equal(new[] { "Invoice", "Purchase order" }, result.Select(s => s.StringValue));
        Assert.True(result[0].Confidence > result[1].Confidence);
    }

    [Fact]
    public void FoundryMock_ExtractsFromTheDocumentText()
    {
        var extractor = (ExtractionModel)new MockMicrosoftFoundryService().Models[AiActionType.Extract].First();
        var doc = new AiDocument(Pdf("INVOICE INV-1001"), "invoice.pdf", "pdf");
        var result = extractor.ExtractDocumentMetadata(doc, new[] { new AiInputTerm("Supplier") }, "Extract.").ToList();
        Assert.Contains(result, s => s.SuggestionName == "__ExtractedText" && s.StringValue.Contains("INV-1001"));
        Assert.Contains(result, s => s.SuggestionName == "__SystemInstructions" && s.StringValue == "Extract.");
        Assert.Contains(result, s => s.SuggestionName == "Supplier");
    }
}
