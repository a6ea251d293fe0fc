/*
 * Runs reporting rules against an in-memory vault and checks the files and mails they produce.
 * Each test calls Setup first, which creates a fresh vault with three Item objects (Bolt 12, Nut
 * 30, Washer 7) and a source object of class 0 that the item search does not match. Rule builds a
 * reporting rule for a chosen format and destination; Module wraps it in a module configuration,
 * and Run commits it for the source object as if after a check-in. The tests then read the result
 * back from the temp folder, the vault, the local SFTP account or the SmtpSink, and Dispose
 * deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Vault;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Excel;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.AdvancedWordSettings;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Email;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Sftp;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Source;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Aspose.Words;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Disk;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Html;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Html;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Disk;
using Fenleno.ExtensionKit.Modules.Reporting.Generators;
using MimeKit;
using Renci.SshNet;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using ReportingConfiguration = Fenleno.ExtensionKit.Modules.Reporting.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.Reporting: report rules run behind the closed licence gate, entered at ExecuteAndCommitLogic (the module's own
    // step after its Enabled check, RuleStep); items found by a vault search, the report delivered to a folder, over SFTP
    // (the local sshd), to the source object or by mail to a receiver the test starts on 127.0.0.1.
    public class ReportJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own temp folder; reports,
        /// templates and downloaded files all go here.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static so the count continues across test instances; Setup increments it with
        /// Interlocked so each vault gets a distinct id.
        /// </summary>
        private static int _vaults;
        private Vault _vault;
        /// <summary>
        /// Ids of the Item class and the Amount property, which Setup assigns and Rule, the
        /// searches and dynamic values reuse.
        /// </summary>
        private int _item, _amount;
        /// <summary>
        /// The three items in creation order, Bolt, Nut and Washer, which is also the row order the
        /// reports are expected to keep.
        /// </summary>
        private ObjVerEx[] _items;
        /// <summary>
        /// The expected CSV: semicolon-separated, CRLF after every line including the last, header
        /// taken from the property names.
        /// </summary>
        private const string Csv = "Name or title;Amount\r\nBolt;12\r\nNut;30\r\nWasher;7\r\n";
        /// <summary>
        /// The same table as SheetRows returns it: the first two cells of each used row joined by
        /// commas.
        /// </summary>
        private static readonly string[] Rows = { "Name or title,Amount", "Bolt,12", "Nut,30", "Washer,7" };

        public void Dispose()
        {
            // The recursive delete also removes files downloaded by ObjectFile; the SFTP file is
            // removed by its own test.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds a property value in one expression so property lists and search values can be
        /// written inline.
        /// </summary>
        private static PropertyValue Prop(int id, MFDataType type, object value)
        {
            var p = new PropertyValue { PropertyDef = id };
            p.TypedValue.SetValue(type, value);
            return p;
        }

        private int AddProperty(string name, MFDataType type)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = type;
            // Returns the id the vault assigns, which the tests then use in searches and in
            // %PROPERTY_id% placeholders.
            return _vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        // Three items of class Item with an Amount, and the report's source document (with a file, if given).
        private ObjVerEx Setup(string file = null)
        {
            // Also needed before the template tests write their own files, which is why those
            // create the folder before calling Setup.
            Directory.CreateDirectory(_dir);
            _vault = new Vault("Report vault", $"{{0F0F0F0F-0000-0000-0000-0000000008{Interlocked.Increment(ref _vaults):D2}}}");
            _item = _vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Item", ObjectType = 0, NamePropertyDef = 0 }).ID;
            _amount = AddProperty("Amount", MFDataType.MFDatatypeInteger);
            // Each item gets class Item, its name as title and its Amount, e.g. ("Nut", 30)
            // becomes an object titled Nut with Amount 30.
            _items = new[] { ("Bolt", 12), ("Nut", 30), ("Washer", 7) }.Select(i => Create(_item, i.Item1, Prop(_amount, MFDataType.MFDatatypeInteger, i.Item2))).ToArray();
            SourceObjectFiles files = null;
            // A file path like Template.xlsx is split into title "Template" and extension "xlsx",
            // the two values ObjectFile later matches on.
            if (file != null)
                (files = new SourceObjectFiles()).AddFile(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file).TrimStart('.'), file);
            // The source is class 0, so the search for class Item never reports it, only the three
            // items.
            return Create(0, "Stock report", null, files);
        }

        private ObjVerEx Create(int cls, string title, PropertyValue extra, SourceObjectFiles files = null)
        {
            var props = new PropertyValues();
            // Property 100 holds the class; the report search in Rule filters on the same property
            // to find the items.
            props.Add(-1, Prop(100, MFDataType.MFDatatypeLookup, cls));
            // Property 0 is the title, which the reports head as "Name or title".
            props.Add(-1, Prop(0, MFDataType.MFDatatypeText, title));
            if (extra != null) props.Add(-1, extra);
            // The object is created checked in; it is marked single-file only when exactly one
            // file is given, and a null file set gives false.
            return new ObjVerEx(_vault, _vault.ObjectOperations.CreateNewObjectEx(0, props, files, files?.Count == 1, true));
        }

        private ExtendedReportingRule Rule(ExportFileFormat format, ExportDestination destination)
        {
            // Word maps to docx, Excel to xlsx, and any other format to its lower-case name, e.g.
            // Csv to csv and Html to html.
            var ext = format == ExportFileFormat.Word ? "docx" : format == ExportFileFormat.Excel ? "xlsx" : format.ToString().ToLowerInvariant();
            // The Vault destination uses ObjectCreated because writing the report into the object
            // would change it again; the last test shows ObjectChanged with Vault is flagged as a
            // loop.
            return new ExtendedReportingRule
            {
                Name = "Report", Enabled = true, Trigger = destination == ExportDestination.Vault ? Trigger.ObjectCreated : Trigger.ObjectChanged,
                ExportData = new ExportData<PropertyForExportWithStyle>
                {
                    ObjectsForExport = new TargetObject { FindTargets = FindTargetsType.ViaSearch, Search = new[] { new Search { PropertyConditions = new List<ExtendedPropertyCondition> {
                        new ExtendedPropertyCondition { Property = new MFIdentifier(100), Value = new TypedValueSetter { Mode = TypedValueSettingMode.StaticValue,
                            TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeLookup, Value = _item } } } } } } },
                    PropertiesForExport = new[] { 0, _amount }.Select(id => new PropertyForExportWithStyle { Type = Common.Config.DataExport.PropertyForExportType.Property, Property = new MFIdentifier(id) }).ToList()
                },
                FileFormatSettings = new ExportFileFormatSettings { FileFormat = format, ExcelFormatSettings = new ExcelExportSettings { Worksheet = "Stock", CreateWorksheet = true } },
                ExportDestinationSettings = new ExportDestinationSettings
                {
                    Destination = destination,
                    DiskDestinationSettings = { Folder = _dir, Filename = "stock-%OBJID%." + ext },
                    VaultDestinationSettings = { Type = FileExportType.AddAsAdditionalFile, Filename = "Stock." + ext }
                }
            };
        }

        // Built as VaultApplication.CreateExtendedReportingModule builds it; the licence stand-in refuses (no licence).
        private ExtendedReportingModule Module(ExtendedReportingRule rule, int smtpPort = 0) => new ExtendedReportingModule(null, new ReportingConfiguration
        {
            Enabled = true,
            MailServer = new OutgoingMailServerConfig { Host = "127.0.0.1", Port = smtpPort, Security = Security.None, From = "vault@example.test" },
            RuleGroups = new List<ExtendedReportingRuleGroup> { new ExtendedReportingRuleGroup { Name = "G", Rules = new List<ExtendedReportingRule> { rule } } }
        }, new EnvironmentsConfiguration(), "ReportJobTests", _vault, null);

        /// <summary>
        /// The first argument identifies the source version as (type-id-version); "Report" is the
        /// rule name Rule sets, so the call selects that rule.
        /// </summary>
        private void Run(ExtendedReportingModule module, ObjVerEx source) => module.CommitRule(_vault, $"({source.Type}-{source.ID}-{source.Version})", null,
            "Report", ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);

        /// <summary>
        /// Version numbers count check-ins: a new object starts at 1 and each report saved into it
        /// adds one.
        /// </summary>
        private int Version(ObjVerEx obj) => _vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true).Version;

        private byte[] ObjectFile(ObjVerEx obj, string title, string ext)
        {
            // Single fails the test if no file or more than one file has that title and extension.
            var file = _vault.ObjectFileOperations.GetFiles(_vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true)).Cast<ObjectFile>().Single(f => f.Title == title && f.Extension == ext);
            // Downloads to a unique name inside the temp folder, so repeated reads never collide
            // and Dispose removes them.
            var path = Path.Combine(_dir, Guid.NewGuid().ToString("N"));
            _vault.ObjectFileOperations.DownloadFile(file.ID, file.Version, path);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Mirrors the rule's "stock-%OBJID%" file name, e.g. a source with ID 5 gives stock-5.csv.
        /// </summary>
        private string DiskFile(ObjVerEx source, string ext) => Path.Combine(_dir, $"stock-{source.ID}.{ext}");

        private static string DocxText(byte[] bytes)
        {
            using var doc = WordprocessingDocument.Open(new MemoryStream(bytes), false);
            // Descendants also finds paragraphs inside table cells, so each cell shows up as its
            // own entry; a trailing empty paragraph leaves a final "|".
            return string.Join("|", doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText));
        }

        private static string[] SheetRows(byte[] bytes, string sheet)
        {
            using var wb = new XLWorkbook(new MemoryStream(bytes));
            // Only columns 1 and 2 are read, so a row with just A1 filled comes out as "Stock
            // list," with an empty second cell.
            return wb.Worksheet(sheet).RowsUsed().Select(r => string.Join(",", r.Cells(1, 2).Select(c => c.GetFormattedString()))).ToArray();
        }

        // Answers the few SMTP lines a client sends, one session at a time, and keeps each message.
        private sealed class SmtpSink : IDisposable
        {
            /// <summary>
            /// Port 0 lets the operating system pick a free loopback port; Port reads the real one
            /// once the listener has started.
            /// </summary>
            private readonly TcpListener _tcp = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Written on the listener thread and read by the test thread, hence the lock when
            /// adding.
            /// </summary>
            public readonly List<MimeMessage> Mails = new List<MimeMessage>();
            public int Port => ((IPEndPoint)_tcp.LocalEndpoint).Port;
            public void Dispose() => _tcp.Stop();

            public SmtpSink()
            {
                _tcp.Start();
                // One client is served to completion before the next is accepted; Stop makes
                // AcceptTcpClient throw, which the catch absorbs to end the loop, and the
                // background thread never keeps the process alive.
                new Thread(() => { try { while (true) using (var c = _tcp.AcceptTcpClient()) Serve(c.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
            }

            private void Serve(Stream s)
            {
                var r = new StreamReader(s, Encoding.ASCII);
                var w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                w.WriteLine("220 sink");
                for (string line; (line = r.ReadLine()) != null;)
                {
                    // EHLO, MAIL FROM, RCPT TO and the like all get a plain 250, so the client can
                    // proceed straight to DATA.
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "QUIT") { w.WriteLine("221 bye"); return; }
                    if (verb != "DATA") { w.WriteLine("250 ok"); continue; }
                    w.WriteLine("354 go");
                    var data = new StringBuilder();
                    // Reads until the lone "." terminator and drops the leading dot from
                    // dot-stuffed lines, restoring the message as sent.
                    for (string d; (d = r.ReadLine()) != ".";) data.Append(d.StartsWith(".") ? d.Substring(1) : d).Append("\r\n");
                    // The message is stored before the 250 reply, so once the client's send
                    // returns the test can already see it.
                    lock (Mails) Mails.Add(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(data.ToString()))));
                    w.WriteLine("250 queued");
                }
            }
        }

        [Fact]
        public void CsvAndWordReportsGoToAFolderAndCsvOverSftp()
        {
            var source = Setup();
            Run(Module(Rule(ExportFileFormat.Csv, ExportDestination.Disk)), source);
            // Each report ends up in the folder, named from the source object's ID.
            Assert.Equal(Csv, File.ReadAllText(DiskFile(source, "csv")));
            Run(Module(Rule(ExportFileFormat.Word, ExportDestination.Disk)), source);
            // The Word report is a table, so header cells and values come out as one paragraph
            // each.
            Assert.Equal("Name or title|Amount|Bolt|12|Nut|30|Washer|7|", DocxText(File.ReadAllBytes(DiskFile(source, "docx"))));

            var rule = Rule(ExportFileFormat.Csv, ExportDestination.Sftp);
            // A unique file name keeps runs from reading or overwriting each other's upload on the
            // shared account.
            var name = $"stock-{Guid.NewGuid():N}.csv";
            rule.ExportDestinationSettings.SftpDestinationSettings = new SftpExportDestination { Host = "127.0.0.1", Username = "sftptest", Password = "sftptest", Path = "/home/sftptest", Filename = name };
            Run(Module(rule), source);
            // Reads the upload back from the same local SSH server on port 22, then deletes it so
            // the account stays empty.
            using var sftp = new SftpClient("127.0.0.1", 22, "sftptest", "sftptest");
            sftp.Connect();
            Assert.Equal(Csv, sftp.ReadAllText("/home/sftptest/" + name));
            sftp.DeleteFile("/home/sftptest/" + name);
        }

        [Fact]
        public void SftpReportIntoAMissingFolderFailsTheRule()
        {
            var source = Setup();
            var rule = Rule(ExportFileFormat.Csv, ExportDestination.Sftp);
            rule.ExportDestinationSettings.SftpDestinationSettings = new SftpExportDestination { Host = "127.0.0.1", Username = "sftptest", Password = "sftptest", Path = "/home/sftptest/no-such-folder", Filename = "stock.csv" };
            // The upload error is not swallowed: it reaches the caller of CommitRule.
            Assert.ThrowsAny<Exception>(() => Run(Module(rule), source));
        }

        [Fact]
        public void ExcelAndHtmlReportsAreAddedToTheSourceObject()
        {
            var source = Setup();
            Run(Module(Rule(ExportFileFormat.Excel, ExportDestination.Vault)), source);
            // The workbook is added to the source object as an additional file titled by the
            // rule's file name, with the rows on the Stock worksheet.
            Assert.Equal(Rows, SheetRows(ObjectFile(source, "Stock", "xlsx"), "Stock"));
            Run(Module(Rule(ExportFileFormat.Html, ExportDestination.Vault)), source);
            var html = Encoding.UTF8.GetString(ObjectFile(source, "Stock", "html"));
            // With the default settings the HTML table puts the property names in a thead row of
            // td cells.
            Assert.Contains("<thead><tr><td>Name or title</td><td>Amount</td></tr></thead>", html);
            Assert.Contains("<tr><td>Washer</td><td>7</td></tr>", html);
            // Version 1 from Setup plus one check-in for the Excel report and one for the HTML
            // report.
            Assert.Equal(3, Version(source));   // one check-in per report
        }

        [Fact]
        public void ReportGeneratorWritesAnHtmlTableOfDynamicValues()
        {
            Setup();
            // IncludeHeader false drops the thead, so the table holds data rows only.
            using var generator = new ReportGenerator(new HtmlDataConverter(new Aspose.Html.HTMLDocument(), new HtmlExportSettings { IncludeHeader = false }),
                new DiskDataExporter(new DiskExportDestination { Folder = _dir, Filename = "items.html" }, _vault));
            var path = generator.Execute(_vault, _items, new[] { new Modules.Reporting.Config.PropertyForExport {
                // The placeholders expand per item, e.g. Bolt with Amount 12 gives "Bolt x12".
                Type = Modules.Reporting.Config.PropertyForExportType.DynamicValue, DynamicValue = $"%TITLE% x%PROPERTY_{_amount}%" } });
            Assert.Contains("<tbody><tr><td>Bolt x12</td></tr><tr><td>Nut x30</td></tr><tr><td>Washer x7</td></tr></tbody>", File.ReadAllText(path));
        }

        [Fact]
        public void AColumnWithoutANameIsLeftOutAndTheDynamicValueAfterItStillFills()
        {
            Setup();
            // Property 9999 is never created in this vault, so its column has no name to take.
            var table = new Common.DataExport.DataGenerator().GetData(_vault, _items, new[] {
                new Common.Config.DataExport.PropertyForExport { Type = Common.Config.DataExport.PropertyForExportType.Property, Property = new MFIdentifier(9999) },
                new Common.Config.DataExport.PropertyForExport { Type = Common.Config.DataExport.PropertyForExportType.DynamicValue, DynamicValue = "%TITLE%" } });
            // Only one column is left, and it is the dynamic value's.
            Assert.Equal(new[] { "DynamicValue 1" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "Bolt", "Nut", "Washer" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void AdvancedWordReportHasAParagraphPerObjectWithItsContent()
        {
            var source = Setup();
            var rule = Rule(ExportFileFormat.Word, ExportDestination.Disk);
            // Advanced reports take their layout from AdvancedExportData rather than from the
            // plain file format settings.
            rule.ReportType = ReportType.Advanced;
            rule.FileFormatSettings = new ExportFileFormatSettings();   // hidden in the editor for advanced reports
            // For every item the search finds, the report writes a Heading1 title, an "In stock"
            // paragraph and a table.
            rule.AdvancedExportData = new AdvancedExportSettings { WordSettings = new AdvancedWordSettings { ParagraphContentSettings = new ParagraphContentSettings
            {
                ParagraphObjectsSearch = rule.ExportData.ObjectsForExport.Search, ParagraphTitle = "Item %TITLE%", BuiltInStyle = StyleIdentifier.Heading1,
                ParagraphContentObjects = new[] { new ParagraphContentObjects { ParagraphContentType = ParagraphContentType.Paragraph,
                    ParagraphFormatSettings = new ParagraphFormatSettings { ParagraphText = $"In stock: %PROPERTY_{_amount}%" } },
                    // a table of the items with the paragraph item's amount or more
                    new ParagraphContentObjects { ParagraphContentType = ParagraphContentType.Table, TableFormatSettings = new WordTableFormatExt { IncludeHeader = false, ExportTableData = new ExportDataExt {
                        PropertiesForExport = rule.ExportData.PropertiesForExport, ObjectsForExport = new[] { new SearchExt { PropertyConditions = new[] { new ExtendedPropertyCondition {
                            // Values come from the paragraph's own item, so the table lists items
                            // whose Amount is at least that item's Amount.
                            Property = new MFIdentifier(_amount), OperatorDropdown = "MFConditionTypeGreaterThanOrEqual", DynamicValuesFrom = ValueFromExtended.ParagraphObject,
                            Value = new TypedValueSetter { Mode = TypedValueSettingMode.CalculatedValue, DynamicValue = $"%PROPERTY_{_amount}%" } } } } } } } } }
            } } };
            Run(Module(rule), source);
            // Traced: Bolt 12 lists Bolt and Nut (Washer's 7 is below 12), Nut 30 lists only Nut,
            // Washer 7 lists all three.
            Assert.Equal("Item Bolt|In stock: 12|Bolt|12|Nut|30|Item Nut|In stock: 30|Nut|30|Item Washer|In stock: 7|Bolt|12|Nut|30|Washer|7|", DocxText(File.ReadAllBytes(DiskFile(source, "docx"))));
        }

        [Fact]
        public void HtmlReportIsMailedAsTheBodyAndCsvAsAnAttachment()
        {
            var source = Setup();
            using var sink = new SmtpSink();
            // The two rules run one after the other, so Mails[0] is the HTML mail and Mails[1] the
            // CSV mail.
            foreach (var format in new[] { ExportFileFormat.Html, ExportFileFormat.Csv })
            {
                var rule = Rule(format, ExportDestination.Email);
                rule.ExportDestinationSettings.EmailDestinationSettings = new EmailExportDestination { To = new[] { new DynamicEmailAddress { Value = "buyer@example.test" } },
                    Subject = "Stock for %TITLE%", EmailBody = new List<EmailBody> { new EmailBody { Body = "See the report." } } };
                Run(Module(rule, sink.Port), source);
            }
            Assert.Equal(2, sink.Mails.Count);
            // %TITLE% in the subject expands to the source object's title, not an item's.
            Assert.Equal("Stock for Stock report", sink.Mails[0].Subject);
            Assert.Equal("buyer@example.test", sink.Mails[0].To.Mailboxes.Single().Address);
            // An HTML report becomes the mail body rather than an attachment.
            Assert.Contains("<td>Nut</td><td>30</td>", sink.Mails[0].HtmlBody);
            var attachment = (MimePart)sink.Mails[1].Attachments.Single();
            // The attachment is named after the rule, "Report", plus the format's extension.
            Assert.Equal("Report.csv", attachment.FileName);
            using var content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            // Decoding strips the transfer encoding; what is left is the CSV bytes, which start
            // with a byte order mark.
            Assert.Equal("\uFEFF" + Csv, Encoding.UTF8.GetString(content.ToArray()));   // UTF-8 with BOM
        }

        [Fact]
        public void WithPropertiesToSetTheReportFillsTheTemplateFileInTheSameCheckIn()
        {
            // The template must exist before Setup attaches it, and Setup's own CreateDirectory
            // has not run yet.
            Directory.CreateDirectory(_dir);
            var template = Path.Combine(_dir, "Template.xlsx");
            using (var wb = new XLWorkbook())
            {
                wb.AddWorksheet("Cover").Cell(1, 1).Value = "Stock list";
                wb.AddWorksheet("Stock");
                wb.SaveAs(template);
            }
            var source = Setup(template);
            // Added after Setup, because AddProperty needs the vault that Setup creates.
            int state = AddProperty("Report state", MFDataType.MFDatatypeText);
            var rule = Rule(ExportFileFormat.Excel, ExportDestination.Vault);
            // The workbook to fill is the source object's file whose name matches Template*, and
            // the result replaces that same file.
            rule.SourceFile = new SourceFile { Type = SourceFileType.FromTrigger, FilenameWildcard = "Template*" };
            rule.ExportDestinationSettings.VaultDestinationSettings = new VaultExportDestination { Type = FileExportType.ReplaceExistingFile, FilenameWildcard = "Template*" };
            // The rule also sets "Report state" to "generated" on the source object.
            rule.Properties = new List<PropertySetterWithUpdateBehavior> { new PropertySetterWithUpdateBehavior { Property = new MFIdentifier(state), AdditionalProperty = true,
                Value = new TypedValueSetter { Mode = TypedValueSettingMode.Static, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeText, Value = "generated" } } } };
            Run(Module(rule), source);

            var latest = _vault.ObjectOperations.GetLatestObjVer(source.ObjID, false, true);
            // Version 2 means the replaced file and the new property value went in with one
            // check-in, not two.
            Assert.Equal(2, latest.Version);
            Assert.Equal("generated", _vault.ObjectPropertyOperations.GetProperty(latest, state).TypedValue.DisplayValue);
            var bytes = ObjectFile(source, "Template", "xlsx");
            Assert.Equal(Rows, SheetRows(bytes, "Stock"));
            // The Cover sheet survives untouched: the report fills only its Stock worksheet.
            Assert.Equal(new[] { "Stock list," }, SheetRows(bytes, "Cover"));
        }

        [Fact]
        public void LoopingRulesAndBadDeliveriesLeaveTheObjectAsItWas()
        {
            // The source gets a Notes.txt file, so the later Missing* search finds a file that
            // does not match.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(_dir).FullName, "Notes.txt"), "notes");
            var source = Setup(Path.Combine(_dir, "Notes.txt"));
            var loop = Rule(ExportFileFormat.Csv, ExportDestination.Vault);
            loop.Trigger = Trigger.ObjectChanged;   // saving the report would change the object again
            var module = Module(loop);
            // Validation reports a Vault destination triggered on change as an error.
            Assert.Contains(module.Validate(module.Config), f => f.Type == ValidationFindingType.Error && f.Message.Contains("infinite loop"));
            Run(module, source);
            // The rule is still run but saves nothing, so the object stays at version 1.
            Assert.Equal(1, Version(source));

            loop.ExportDestinationSettings.VaultDestinationSettings.Filename = "Stock";   // no extension
            // A monitored property clears the loop error, as the next assertion checks, so the run
            // gets as far as the file name.
            loop.MonitoredProperties = new List<MonitoredPropertyCondition> { new MonitoredPropertyCondition { Property = new MFIdentifier(_amount) } };
            Assert.DoesNotContain(module.Validate(module.Config), f => f.Type == ValidationFindingType.Error);
            Assert.Contains("New file name not set", Assert.ThrowsAny<Exception>(() => Run(module, source)).ToString());
            loop.ExportDestinationSettings.VaultDestinationSettings = new VaultExportDestination { Type = FileExportType.ReplaceExistingFile, FilenameWildcard = "Missing*" };
            // Replace mode needs a file matching the wildcard; Notes.txt does not match Missing*.
            Assert.Contains("did not find any file to update", Assert.ThrowsAny<Exception>(() => Run(module, source)).ToString());
            Assert.Equal(1, Version(source));
            // After both failed runs the object is neither advanced nor left checked out.
            Assert.False(_vault.ObjectOperations.IsObjectCheckedOut(source.ObjID));

            var keep = Rule(ExportFileFormat.Csv, ExportDestination.Disk);
            // With Overwrite off, a second report to the same file name is refused.
            keep.ExportDestinationSettings.DiskDestinationSettings.Overwrite = false;
            Run(Module(keep), source);
            Assert.ThrowsAny<Exception>(() => Run(Module(keep), source));   // the file is there
            // A file name leading out of the target folder is rejected before anything is written.
            keep.ExportDestinationSettings.DiskDestinationSettings.Filename = "../outside.csv";
            Assert.Contains("outside the folder", Assert.ThrowsAny<Exception>(() => Run(Module(keep), source)).ToString());
        }

        [Fact]
        public void ADynamicValueNamesThePropertyByADottedAlias()
        {
            Setup();
            var amount = _vault.PropertyDefOperations.GetPropertyDefAdmin(_amount);
            // Gives the Amount property an alias, so a dynamic value can refer to it by name
            // instead of by id.
            amount.SemanticAliases.Value = "PD.Amount";
            _vault.PropertyDefOperations.UpdatePropertyDefAdmin(amount);
            var table = new Common.DataExport.DataGenerator().GetData(_vault, _items, new[] { new Common.Config.DataExport.PropertyForExport {
                // %PROPERTY_{PD.Amount}% resolves through the alias, e.g. Nut gives "Nut x30".
                Type = Common.Config.DataExport.PropertyForExportType.DynamicValue, DynamicValue = "%TITLE% x%PROPERTY_{PD.Amount}%" } });
            Assert.Equal(new[] { "Bolt x12", "Nut x30", "Washer x7" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void AnItemMustMeetEveryContainsConditionOfTheSearchToBeReported()
        {
            var source = Setup();
            var rule = Rule(ExportFileFormat.Csv, ExportDestination.Disk);
            var search = rule.ExportData.ObjectsForExport.Search.Single();
            // Bolt has an "o" and a "t", Nut only a "t", Washer neither.
            search.PropertyConditions = search.PropertyConditions.Concat(new[] { "o", "t" }.Select(text => new ExtendedPropertyCondition
            {
                Property = new MFIdentifier(0), OperatorDropdown = "MFConditionTypeContains",
                Value = new TypedValueSetter { Mode = TypedValueSettingMode.StaticValue, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeText, Value = text } }
            })).ToList();
            Run(Module(rule), source);
            // Only Bolt has both letters, so the CSV holds the header and one row.
            Assert.Equal("Name or title;Amount\r\nBolt;12\r\n", File.ReadAllText(DiskFile(source, "csv")));
        }

        [Fact]
        public void AUserRecipientLeftEmptyIsPassedOverAndTheReportIsMailedToTheOthers()
        {
            var source = Setup();
            using var sink = new SmtpSink();
            var rule = Rule(ExportFileFormat.Csv, ExportDestination.Email);
            rule.ExportDestinationSettings.EmailDestinationSettings = new EmailExportDestination { To = new[] {
                    new DynamicEmailAddress { RecipientType = DynamicEmailAddressType.User }, new DynamicEmailAddress { Value = "buyer@example.test" } },
                Subject = "Stock", EmailBody = new List<EmailBody> { new EmailBody { Body = "See the report." } } };
            Run(Module(rule, sink.Port), source);
            // The one mail still goes out, with the literal address as its only recipient.
            Assert.Equal("buyer@example.test", sink.Mails.Single().To.Mailboxes.Single().Address);
        }
    }
}
