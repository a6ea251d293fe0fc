/*
 * Each test works against a Vault whose constructor-added Item class and three text properties
 * (Code, Qty, Error) give the IDs the tests use. Create stores objects with xlsx files written
 * first to a per-instance temp folder. Run and RunWriter build a one-rule configuration and call
 * the module entry points, after which Text and Sheet read the latest object version back. The SQL
 * tests write straight to a PostgreSQL database through Excel2SqlWriter and query the table
 * afterwards. xUnit builds a new instance per test, so each test gets its own folder, which
 * Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using MFilesAPI.Extensions;
using Xunit;
using Fenleno.Common.Sql;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.MFiles;
using Fenleno.ExcelIntegration.Sql;
using Fenleno.ExcelIntegration.Sql.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.ExcelIntegration;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Database;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.ColumnMappings;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent;
using SqlMapping = Fenleno.ExcelIntegration.Sql.Configuration.ColumnMapping;
using MFilesMapping = Fenleno.ExcelIntegration.MFiles.Configuration;
using ResultType = Fenleno.ExcelIntegration.Core.Common.MFilesPropertyType;

namespace Fenleno.ExtensionKit.Tests;

// Fenleno.ExtensionKit.Modules.ExcelIntegration (on Fenleno.ExcelIntegration.Core, Fenleno.ExcelIntegration.Excel, Fenleno.ExcelIntegration.MFiles, Fenleno.ExcelIntegration.Sql, Fenleno.ExtensionKit.Common.Excel) and Fenleno.ExtensionKit.Modules.ExcelWriter: Excel jobs on xlsx files made here with ClosedXML, behind the closed licence gate:
// the integration rule at ExecuteAndCommitLogic (RuleStep), the writer at RunAction.
public class ExcelJobTests : IDisposable
{
    /// <summary>
    /// The PostgreSQL server the SQL tests use; they write to the tables excel_job_items and
    /// excel_job_codes there.
    /// </summary>
    private const string Pg = "Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test";
    /// <summary>
    /// Create writes each xlsx file into this folder before adding it to the vault.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "excel-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly Vault _vault = new Vault("Excel vault", "{0F0F0F0F-0000-0000-0000-000000000901}");
    /// <summary>
    /// Property definition IDs assigned by the vault in the constructor.
    /// </summary>
    private readonly int _item, _code, _qty, _error;

    public ExcelJobTests()
    {
        // Create later fills property 100 with the class and property 0 with the title.
        _item = _vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Item", ObjectType = 0, NamePropertyDef = 0 }).ID;
        // Adds a text property definition and returns the ID the vault gave it.
        int Add(string name)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            return _vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }
        (_code, _qty, _error) = (Add("Code"), Add("Qty"), Add("Error"));
    }

    /// <summary>
    /// Deletes the folder recursively, including the files Create wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    // Sheet1 with the rows given (numbers as numbers); a defined name over column A when range is set.
    private static byte[] Xlsx(string range, params string[][] rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Sheet1");
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++)
                ws.Cell(r + 1, c + 1).Value = double.TryParse(rows[r][c], out var d) ? d : (XLCellValue)rows[r][c];
        // The defined name spans A1 down to the last given row. For example, three rows give the
        // name over A1:A3.
        if (range != null) wb.DefinedNames.Add(range, ws.Range(1, 1, rows.Length, 1));
        var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// The property values are the class (100, lookup), the title (0, text), then each (id, text)
    /// pair. Files are written to disk and added as source files.
    /// </summary>
    private ObjVerEx Create(string title, int cls, (int, string)[] values, params (string name, byte[] content)[] files)
    {
        var props = new PropertyValues();
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)cls), (0, MFDataType.MFDatatypeText, title) }
                     .Concat(values.Select(v => (v.Item1, MFDataType.MFDatatypeText, (object)v.Item2))))
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var sources = new SourceObjectFiles();
        foreach (var (name, content) in files)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, content);
            // Each file is added with extension "xlsx" and its name without extension as title.
            // Sheet later looks files up by that title, such as "quote" or "offer".
            sources.AddFile(Path.GetFileNameWithoutExtension(name), "xlsx", path);
        }
        // One file gives a single-file document, and none or several give a multi-file one. The
        // object is created checked in.
        return new ObjVerEx(_vault, _vault.ObjectOperations.CreateNewObjectEx(0, props, sources, files.Length == 1, true));
    }

    /// <summary>
    /// Re-reads the newest version, so assertions see what a module committed after creation.
    /// </summary>
    private ObjVerEx Latest(ObjVerEx obj) => new ObjVerEx(_vault, _vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true));

    private string Text(ObjVerEx obj, int pd)
    {
        var props = Latest(obj).Properties;
        // Returns null when the latest version lacks the property, otherwise its display text.
        return props.IndexOf(pd) > 0 ? props.SearchForProperty(pd).TypedValue.DisplayValue : null;
    }

    private IXLWorksheet Sheet(ObjVerEx obj, string title)
    {
        var latest = Latest(obj);
        // Single throws unless exactly one file carries the title.
        var file = _vault.ObjectFileOperations.GetFiles(latest.ObjVer).Cast<ObjectFile>().Single(f => f.Title == title);
        var ms = new MemoryStream();
        using (var s = _vault.ObjectFileOperations.OpenFileForReading(file, _vault)) s.CopyTo(ms);
        // The file is copied into memory, and Sheet1 of that copy is returned.
        return new XLWorkbook(ms).Worksheet("Sheet1");
    }

    /// <summary>
    /// Finds objects whose class (property 100) is Item. Each access builds a new Search.
    /// </summary>
    private Search Items => new Search
    {
        PropertyConditions = new List<ExtendedPropertyCondition> { new ExtendedPropertyCondition
        {
            Property = new MFIdentifier(100),
            Value = new TypedValueSetter { Mode = TypedValueSettingMode.StaticValue, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeLookup, Value = _item } }
        } }
    };

    /// <summary>
    /// Fills the rule name, the enable flag and the "*.xlsx" wildcard, wraps the rule in group "G",
    /// and commits "Import" for the trigger's latest version.
    /// </summary>
    private void Run(ObjVerEx trigger, ExcelIntegrationRule rule)
    {
        (rule.Name, rule.Enabled, rule.FilenameWildcardsConfig) = ("Import", true, new[] { "*.xlsx" });
        var config = new Modules.ExcelIntegration.Config.Configuration
        {
            Enabled = true,
            RuleGroups = new List<ExcelIntegrationRuleGroup> { new ExcelIntegrationRuleGroup { Name = "G", Rules = new List<ExcelIntegrationRule> { rule } } }
        };
        var module = new ExcelIntegrationModule(null, config, new EnvironmentsConfiguration(), "ExcelJobTests", _vault, null);
        Assert.False(module.Enabled);   // licence gate closed
        var t = Latest(trigger).ObjVer;
        // The object goes in as "(type-id-version)", for example "(0-5-1)". The tests rely on
        // CommitRule running the rule although the module reports Enabled false.
        module.CommitRule(_vault, $"({t.Type}-{t.ID}-{t.Version})", null, "Import", Common.ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
    }

    /// <summary>
    /// Maps an Excel column letter to a property definition.
    /// </summary>
    private static ExcelColumn2MFMapping Column(string column, int pd) => new ExcelColumn2MFMapping { ExcelColumn = column, Property = new MFIdentifier(pd) };

    [Fact]
    public void RangeUpdatesTheMatchedItemAndCreatesEachUnmatchedCodeOnce()
    {
        // Alpha is an Item with Code A1, so the Items search can match it.
        var alpha = Create("Alpha", _item, new[] { (_code, "A1"), (_qty, "1") });
        // Stock has class 0, not Item, so the Items search never returns the trigger. Its rows are
        // the header, then A1/5, B2/7 and B2/9.
        var stock = Create("Stock", 0, new (int, string)[0], ("stock.xlsx", Xlsx(null, new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "B2", "7" }, new[] { "B2", "9" })));

        // The column condition reads its ExcelColumn even for a Property match (the column values go unused then).
        var byCode = new ColumnStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code), ExcelColumn = "A" };
        Run(stock, new ExcelIntegrationRule { Excel2MFilesActions = new[] { new Excel2MFilesAction
        {
            // Rows 1 to 10 over columns A–B cover the header and all three data rows.
            Name = "Rows", ActionType = ActionType.Range, Sheet = "Sheet1", StartColumn = "A", StartRow = 1, LastColumn = "B", LastRow = 10,
            TargetSearch = new[] { Items }, ColumnMatchTargetConfig = new[] { new ColumnMatchTargetObjBy { ColumnStatusFieldPropertyCondition = new[] { byCode } } },
            ExcelColumnMappingsConfig = new[] { Column("A", _code), Column("B", _qty) },
            CreateIfNotExists = true, ObjType = new MFIdentifier(0), NewObjectClass = new MFIdentifier(_item),
            CheckForDuplicates = true, DuplicateDetectionRule = new ExcelDuplicateDetectionRule { UniqueProperties = new[] { new MFIdentifier(_code) } }
        } } });

        // The A1 row matched Alpha through Code, so its Qty changed from 1 to 5.
        Assert.Equal("5", Text(alpha, _qty));
        var created = Items.Find(stock).Single(o => o.ID != alpha.ID);   // the second B2 row is a duplicate: one new item
        // The first B2 row created the item, which is why Qty is 7 and not 9.
        Assert.Equal(("B2", "7"), (Text(created, _code), Text(created, _qty)));
    }

    [Fact]
    public void CellGoesIntoTheSourceAndAFailingReadIsWrittenToTheErrorProperty()
    {
        // The sheet has one row: A1 holds the text "Qty" and B1 the number 12.
        var order = Create("Order", 0, new (int, string)[0], ("order.xlsx", Xlsx(null, new[] { "Qty", "12" })));
        var cell = new Excel2MFilesAction
        {
            Name = "Qty", ActionType = ActionType.Property, ValueType = ExcelValueType.SimpleValue, SimpleProperty = new MFIdentifier(_qty),
            MapMode = CopyModeExt.SourceObject, LookupType = ExcelLookupType.Cell, Sheet = "Sheet1", Column = "B", Row = 1
        };
        // With Continue, a failing action writes its message to the Error property.
        var rule = new ExcelIntegrationRule { Excel2MFilesActions = new[] { cell }, ErrorProperty = new MFIdentifier(_error), ErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Continue };
        Run(order, rule);
        // The numeric cell 12 is stored as the text "12".
        Assert.Equal("12", Text(order, _qty));
        // A successful run leaves Error empty.
        Assert.True(string.IsNullOrEmpty(Text(order, _error)));

        // No sheet name: the reader throws, the action's error goes to the error property and nothing else changes.
        (cell.Sheet, cell.SimpleProperty) = ("", new MFIdentifier(_code));
        // The target was switched to Code so any stray write would show. Code stays empty.
        Run(order, rule);
        Assert.True(string.IsNullOrEmpty(Text(order, _code)));
        // The message names the failing action in square brackets.
        Assert.Contains("action [Qty]", Text(order, _error));

        // A range is joined into one text value, numbers too.
        (cell.Sheet, cell.LookupType, cell.StartColumn, cell.StartRow, cell.LastRow, cell.Delimiter) = ("Sheet1", ExcelLookupType.VerticalRange, "B", 1, 1, ";");
        // The vertical range is B1 to B1, a single cell. With ";" as delimiter the result is
        // "12;", so the delimiter follows each value, the last one included.
        Run(order, rule);
        Assert.Equal("12;", Text(order, _code));
    }

    [Fact]
    public void SheetIsWrittenIntoAPostgreSqlTableAndAnUnconfiguredConnectionGoesToTheErrorProperty()
    {
        // The sheet has a header row (Code, Qty), then A1/5 and B2/7.
        var report = Create("Report", 0, new (int, string)[0], ("report.xlsx", Xlsx(null, new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "B2", "7" })));
        // Arguments are wildcard, sheet, first row, first column, last row and last column. Row 1
        // supplies the column names, and rows 2–3 become the data.
        var data = new ExcelMFilesReader(report).ReadCellsRange("*.xlsx", "Sheet1", 1, "A", 3, "B");
        // DataTable columns are matched to database columns by name, and Qty is written as Int32.
        // Rollback applies when a write fails.
        var config = new Excel2SqlWriterConfiguration(Database.PostgreSql, Pg, "excel_job_items", new List<SqlMapping>
        {
            new SqlMapping(new DataTableColumn("Code"), new DatabaseColumn("code", DbType.String)),
            new SqlMapping(new DataTableColumn("Qty"), new DatabaseColumn("qty", DbType.Int32))
        }) { ErrorHandlingBehavior = ErrorHandlingBehavior.Rollback };
        // The counts returned add up to the rows written: 2, for A1 and B2.
        Assert.Equal(2, new Excel2SqlWriter(config).WriteData(data).Sum());
        using (var connection = DatabaseConnectionFactory.CreateConnection(Database.PostgreSql, Pg))
        using (var cmd = connection.CreateCommand())
        {
            connection.Open();
            // string_agg sorted by code must equal exactly "A1=5,B2=7", so any other rows already
            // in the table would fail this check.
            cmd.CommandText = "SELECT string_agg(code || '=' || qty, ',' ORDER BY code) FROM excel_job_items";
            Assert.Equal("A1=5,B2=7", cmd.ExecuteScalar());
        }

        // The module's database action offers SQL Server only (ExcelDatabase); without a connection string it fails
        // and the message lands in the error property.
        Run(report, new ExcelIntegrationRule
        {
            TargetType = ExcelIntegrationTargetType.Database, ErrorProperty = new MFIdentifier(_error), ErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Continue,
            Excel2DatabaseActions = new List<Excel2DatabaseAction> { new Excel2DatabaseAction { Name = "ToDb", ConnectionString = new ExtensionKit.Common.Sql.Config.ExcelConnectionString { SingleLineConnectionString = true }, DatabaseTable = "t" } }
        });
        Assert.Contains("action [ToDb]", Text(report, _error));
        // The message names the cause along with the action.
        Assert.Contains("Database connection not configured", Text(report, _error));
    }

    [Fact]
    public void RangeWithoutAFirstRowIsReadFromRowOne()
    {
        var report = Create("Report", 0, new (int, string)[0], ("report.xlsx", Xlsx(null, new[] { "Code", "Qty" }, new[] { "A1", "5" })));
        // A null first row still starts reading at row 1, so row 1 gives the column names.
        var data = new ExcelMFilesReader(report).ReadCellsRange("*.xlsx", "Sheet1", null, "A", 2, "B");
        Assert.Equal(new[] { "Code", "Qty" }, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Only row 2 remains as data, holding A1 in column 0.
        Assert.Equal("A1", data.Rows.Cast<DataRow>().Single()[0]);
    }

    [Fact]
    public void BooleanCellsAreWrittenWhateverTheirCase()
    {
        var pd = new PropertyDefAdmin();
        pd.PropertyDef.Name = "Approved";
        pd.PropertyDef.DataType = MFDataType.MFDatatypeBoolean;
        // A Boolean property is added just for this test.
        var approved = _vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        var data = new DataTable();
        data.Columns.Add("Approved");
        // One column of mixed-case values; "yes" counts as true, giving true, true, false, true.
        foreach (var cell in new[] { "TRUE", "yes", "FALSE", "true" })
            data.Rows.Add(cell);

        // The horizontal writer reads a table row (a column of the transposed table), the vertical one a column.
        var horizontal = new Excel2MFilesHorizontalWriter(_vault, new MFilesMapping.Excel2MFilesHorizontalWriterConfiguration(new[]
            { new MFilesMapping.RowMapping(new DataTableRow(0), new MFIdentifier(approved), ResultType.SimpleValue) }));
        // The mapping asks for Text, yet the values come out as booleans, so the property's
        // Boolean type decides the conversion.
        var vertical = new Excel2MFilesWriter(_vault, new MFilesMapping.Excel2MFilesWriterConfiguration(new[]
            { new MFilesMapping.ColumnMapping(new DataTableColumn(0), new MFIdentifier(approved), ResultType.Text) }));
        var expected = new object[] { true, true, false, true };
        // Row 0 of the transposed one-column table still yields all four values.
        Assert.Equal(expected, horizontal.WriteData(data).Select(p => p.TypedValue.Value));
        Assert.Equal(expected, vertical.WriteData(data).Select(p => p.TypedValue.Value));
    }

    [Fact]
    public void DeleteAndInsertWithoutAnAnnotationReplacesTheRowsOfTheTable()
    {
        // Builds a one-column table from the codes, writes it with DeleteAndInsert and returns the
        // summed counts.
        long Write(params string[] codes)
        {
            var data = new DataTable();
            data.Columns.Add("Code");
            foreach (var code in codes)
                data.Rows.Add(code);
            var config = new Excel2SqlWriterConfiguration(Database.PostgreSql, Pg, "excel_job_codes", new List<SqlMapping>
            {
                new SqlMapping(new DataTableColumn("Code"), new DatabaseColumn("code", DbType.String))
            }) { WriteMode = WriteMode.DeleteAndInsert, ErrorHandlingBehavior = ErrorHandlingBehavior.Rollback };
            return new Excel2SqlWriter(config).WriteData(data).Sum();
        }
        Assert.Equal(2, Write("A1", "B2"));
        // The second call writes one row and replaces the earlier two.
        Assert.Equal(1, Write("C3"));
        using (var connection = DatabaseConnectionFactory.CreateConnection(Database.PostgreSql, Pg))
        using (var cmd = connection.CreateCommand())
        {
            connection.Open();
            cmd.CommandText = "SELECT string_agg(code, ',' ORDER BY code) FROM excel_job_codes";
            // Only C3 is left; A1 and B2 were removed by the second write.
            Assert.Equal("C3", cmd.ExecuteScalar());
        }
    }

    /// <summary>
    /// Subclass that exposes the protected RunAction to the tests. It passes null for the first and
    /// last base arguments.
    /// </summary>
    private class Writer : ExcelWriterModule
    {
        public Writer(Vault vault) : base(null, new Modules.ExcelWriter.Config.Configuration { Enabled = true }, new EnvironmentsConfiguration(), "ExcelJobTests", vault, null) { }
        public bool Run(FileBasedRule rule, FileActionConfig action, ObjID obj, Vault vault) => RunAction(rule, action, obj, vault);
    }

    /// <summary>
    /// Forces the action on with SourceObject mapping, wraps it in a rule that matches the source
    /// wildcard, and returns RunAction's result.
    /// </summary>
    private bool RunWriter(ObjVerEx obj, ExcelWriterFileActionConfig action, string source)
    {
        (action.Enabled, action.MapMode) = (true, CopyModeExt.SourceObject);
        var rule = new ExcelWriterRule { Name = "Write", Enabled = true, FilenameWildcardsConfig = new EkPlaceholderText[] { source }, ExcelFileActions = new[] { action } };
        var writer = new Writer(_vault);
        Assert.False(writer.Enabled);   // licence gate closed
        return writer.Run(rule, action, obj.ObjID, _vault);
    }

    [Fact]
    public void CellActionWritesThePropertyIntoTheCellAndTheHeader()
    {
        // The sheet row holds "Number" in A1 and empty text in B1. The object's Code is "Q-7".
        var doc = Create("Quote 7", 0, new[] { (_code, "Q-7") }, ("quote.xlsx", Xlsx(null, new[] { "Number", "" })));
        // The placeholder %PROPERTY_{id}% takes that property's value. %PROPERTY_0% gives the
        // title, which Create stored in property 0.
        Assert.True(RunWriter(doc, new ExcelWriterFileActionConfig
        {
            Action = FileActionType.Cell,
            Cell = new CellSettingsConfig { Cell = new[]
            {
                new CellConfig { CellActionType = CellActionType.Cell, Sheet = "Sheet1", Column = "B", Row = 1, CellValue = $"%PROPERTY_{_code}%" },
                new CellConfig { CellActionType = CellActionType.Header, Sheet = "Sheet1", HeaderFooterPosition = Position.Center, CellValue = "%PROPERTY_0%" }
            } }
        }, "*.xlsx"));
        // Version 2 shows the write checked in a new version.
        Assert.Equal(2, Latest(doc).ObjVer.Version);
        var sheet = Sheet(doc, "quote");
        Assert.Equal("Q-7", sheet.Cell("B1").GetString());
        // The header text is read for odd pages, where the centre header shows the title.
        Assert.Contains("Quote 7", sheet.PageSetup.Header.Center.GetText(XLHFOccurrence.OddPages));
    }

    [Fact]
    public void WriterActionWhoseTargetSearchFindsNothingFails()
    {
        var doc = Create("Quote 8", 0, new (int, string)[0], ("quote.xlsx", Xlsx(null, new[] { "Number", "" })));
        // No Item objects exist in this test, so the target search returns nothing.
        var action = new ExcelWriterFileActionConfig
        {
            Enabled = true, MapMode = CopyModeExt.SpecifyTargetObject, Action = FileActionType.Cell,
            TargetObj = new TargetObject { FindTargets = FindTargetsType.ViaSearch, Search = new[] { Items } },
            Cell = new CellSettingsConfig { Cell = new[] { new CellConfig { CellActionType = CellActionType.Cell, Sheet = "Sheet1", Column = "B", Row = 1, CellValue = "Q-8" } } }
        };
        var rule = new ExcelWriterRule { Name = "Write", Enabled = true, FilenameWildcardsConfig = new EkPlaceholderText[] { "*.xlsx" }, ExcelFileActions = new[] { action } };
        // RunAction reports failure, and the object stays at version 1.
        Assert.False(new Writer(_vault).Run(rule, action, doc.ObjID, _vault));
        Assert.Equal(1, Latest(doc).ObjVer.Version);
    }

    [Fact]
    public void CopyContentCopiesANamedRangeFromTheSourceFileIntoTheTargetFile()
    {
        // The object has two files, so it is multi-file. "Prices" covers A1:A3 (10, 20, 30) in
        // template.xlsx, and "Lines" covers A1:A2 (old, old) in offer.xlsx.
        var doc = Create("Pack", 0, new (int, string)[0],
            ("template.xlsx", Xlsx("Prices", new[] { "10" }, new[] { "20" }, new[] { "30" })), ("offer.xlsx", Xlsx("Lines", new[] { "old" }, new[] { "old" })));
        // template.xlsx is the source and offer.xlsx the target for copying Prices into Lines.
        Assert.True(RunWriter(doc, new ExcelWriterFileActionConfig
        {
            Action = FileActionType.CopyContent, TargetFilenameWildcardsConfig = new EkPlaceholderText[] { "offer.xlsx" },
            CopyContent = new CopyContentSettingsConfig { CopyContent = new[] { new CopyContentConfig { SourceRange = "Prices", TargetRange = "Lines" } } }
        }, "template.xlsx"));
        var sheet = Sheet(doc, "offer");
        // All three values land in A1:A3 of offer, the third in A3 just below the two-row Lines
        // range.
        Assert.Equal(new[] { "10", "20", "30" }, Enumerable.Range(1, 3).Select(r => sheet.Cell(r, 1).GetString()));
    }
}
