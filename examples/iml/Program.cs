// The M-Files Intelligence Service host's part for Fenleno.ExtensionKit.DocumentAi.IML: loads the vault, starts the application class
// Fenleno.ExtensionKit.DocumentAi.IML.ImlApplication by name (as the host does), builds the provider from
// config.json, sends it a metadata request for a new, unclassified PDF and prints what comes back. The licence
// stand-in refuses, so the application has no Document AI service and gives no suggestions.
//   dotnet build examples/iml/ImlExample.csproj
//   mono examples/iml/bin/Debug/net48/ImlExample.exe examples/vault.json examples/iml/config.json
using System;
using System.IO;
using System.Linq;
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

var suggestions = provider.ExtractMetadata(context, request).Suggestions;
Console.WriteLine($"Document AI services: [{string.Join(", ", DocumentAiImlService.DocAiServices.Keys)}]");
Console.WriteLine($"Suggestions for the unclassified PDF: {suggestions.Count}");
foreach (var s in suggestions)
    Console.WriteLine($"  {s.Term} = {s.RawValue} ({s.Confidence:0.00}){(s.IsClassSuggestion ? " [class]" : "")}");
Console.WriteLine($"Terms: {service.GetTerminology(context, "DocumentAI").Terms.Count()}");
Console.WriteLine(service.GetDashboardContent(context, "DocumentAI"));
return 0;
