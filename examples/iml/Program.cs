// The M-Files Intelligence Service host's part for 041: loads the vault, starts the application class
// Fenleno.ExtensionKit.DocumentAi.IML.ImlApplication by name (as the host does), builds the provider from
// config.json and sends it a metadata request for a new, unclassified PDF. The licence stand-in refuses,
// so the licensed run has no AI service; the second run puts the part's own mock Azure service behind
// that check (as the tests do) and prints the class and property suggestions.
//   dotnet build examples/iml/ImlExample.csproj
//   mono examples/iml/bin/Debug/net48/ImlExample.exe examples/vault.json examples/iml/config.json
using System;
using System.IO;
using System.Linq;
using Fenleno.DocumentAi.Azure.Mock;
using Fenleno.ExtensionKit.DocumentAi.IML;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.Framework.Applications;
using MFiles.Extensibility.IntelligenceServices;
using MFilesAPI;
using Newtonsoft.Json.Linq;

var vault = Fenleno.VaultHost.VaultLoader.Load(JObject.Parse(File.ReadAllText(args[0])));
var context = new OperationContext(vault);
var type = typeof(DocumentAiImlService).Assembly.GetType("Fenleno.ExtensionKit.DocumentAi.IML.ImlApplication", true);
var application = (VaultApplication)Activator.CreateInstance(type, true);
application.Start(context, new ApplicationContext { Name = "Document AI IML", Guid = Fenleno.ExtensionKit.Common.Constants.AdditionalApplications.EkDocumentAiImlGuid });
var service = (DocumentAiImlService)application.Services.Single();
var provider = service.ConstructFromJson(context, "DocumentAI", File.ReadAllText(args[1]));

var pdf = new Aspose.Pdf.Document();
pdf.Pages.Add().Paragraphs.Add(new Aspose.Pdf.Text.TextFragment("INVOICE INV-1001  Total 1234.56"));
using var ms = new MemoryStream();
pdf.Save(ms);
var request = new MetadataRequest { FileContents = { new FileContent("pdf", ms.ToArray()) }, ExistingMetadata = new PropertyValues() };

void Run(string title)
{
    Console.WriteLine($"== {title}: services [{string.Join(", ", DocumentAiImlService.DocAiServices.Keys)}]");
    foreach (var s in provider.ExtractMetadata(context, request).Suggestions)
        Console.WriteLine($"  {s.Term} = {s.RawValue} ({s.Confidence:0.00}){(s.IsClassSuggestion ? " [class]" : "")}");
}

Run("licensed run (the licence stand-in refuses)");
DocumentAiImlService.DocAiServices = new() { ["AzureDocumentIntelligenceService"] = new MockAzureDocumentIntelligenceService() };
Run("behind the licence check, mock Azure service");
Console.WriteLine("== terms: " + string.Join("; ", service.GetTerminology(context, "DocumentAI").Terms.Take(4)) + " ...");
return 0;
