/*
 * Builds an in-memory vault with an Item class and four text properties, writes small docx files
 * into a per-instance temp folder, attaches them to new objects, and runs a Word module directly
 * on those objects. Reader tests go through Read(trigger, rule), which wraps one rule in a
 * one-group configuration and commits it against the trigger's latest version. Writer tests go
 * through Write, which reaches the protected RunAction through a small subclass. Assertions reread
 * the latest object version, so each check sees what the module committed. xUnit makes a new
 * instance for every test, so each test gets its own vault and folder, and Dispose deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using MFilesAPI.Extensions;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Common.Word;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.ColumnMappings;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles.RowMappings;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ReplaceHeaderAndFooter;
using W = DocumentFormat.OpenXml.Wordprocessing;
using FileActionType = Fenleno.ExtensionKit.Modules.WordWriter.Enums.FileActionType;

namespace Fenleno.ExtensionKit.Tests;

// Fenleno.ExtensionKit.Modules.WordIntegration (on Fenleno.WordIntegration.Core/Fenleno.WordIntegration.MFiles) and Fenleno.ExtensionKit.Modules.WordWriter (on Fenleno.WordIntegration.MFiles/Fenleno.WordIntegration.Word): Word jobs on docx files made here with DocumentFormat.OpenXml, behind
// the closed licence gate: the reader rule at ExecuteAndCommitLogic (RuleStep), the
// writer at RunAction. Written files are read back with DocumentFormat.OpenXml.
public class WordJobTests : IDisposable
{
    /// <summary>
    /// Created while the instance is constructed; Create copies each docx here before the vault
    /// takes it as a source file.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "word-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Every class, property and object a test uses lives in this one vault instance.
    /// </summary>
    private readonly Vault _vault = new Vault("Word vault", "{0F0F0F0F-0000-0000-0000-000000000A01}");
    /// <summary>
    /// Vault IDs filled in by the constructor; the readonly fields can only be set there.
    /// </summary>
    private readonly int _item, _code, _qty, _customer, _error;

    public WordJobTests()
    {
        // Item objects use object type 0 and take their name from the built-in property 0, which
        // is the property Create writes the title into.
        _item = _vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Item", ObjectType = 0, NamePropertyDef = 0 }).ID;
        // Adds a text property definition with the given name and returns the ID the vault assigns
        // to it.
        int Add(string name)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            return _vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }
        (_code, _qty, _customer, _error) = (Add("Code"), Add("Qty"), Add("Customer"), Add("Error"));
    }

    /// <summary>
    /// The recursive delete also removes the docx copies that Create wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Preserve keeps leading and trailing spaces in the run text when the document is saved.
    /// </summary>
    private static W.Paragraph P(string text) => new W.Paragraph(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));

    /// <summary>
    /// The TableCaption value is the table's title, which the configs match by name or wildcard
    /// ("Item*", "Summary", "Lines"); each string array becomes one row with one cell per string,
    /// so Table("Items", {"Code","Qty"}, {"A1","5"}) gives a two-by-two table.
    /// </summary>
    private static W.Table Table(string title, params string[][] rows) => new W.Table(new OpenXmlElement[] { new W.TableProperties(new W.TableCaption { Val = title }) }
        .Concat(rows.Select(r => new W.TableRow(r.Select(c => new W.TableCell(P(c))).ToArray()))));

    /// <summary>
    /// The bookmark wraps a single run, so that run's text is what the reader takes and what the
    /// writer replaces.
    /// </summary>
    private static W.Paragraph Bookmark(string name, string text) => new W.Paragraph(new W.BookmarkStart { Name = name, Id = "1" }, new W.Run(new W.Text(text)), new W.BookmarkEnd { Id = "1" });

    /// <summary>
    /// Returns docx bytes with one default header part holding the header text and a body of the
    /// given elements, closed by section properties that point at that header.
    /// </summary>
    private static byte[] Docx(string header, params OpenXmlElement[] body)
    {
        var ms = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            var hp = main.AddNewPart<HeaderPart>();
            hp.Header = new W.Header(P(header));
            // The section properties are placed after all body elements, where they refer the
            // default header to the new header part by its relationship ID.
            main.Document = new W.Document(new W.Body(body.Concat(new OpenXmlElement[] { new W.SectionProperties(
                new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(hp) }) }).ToArray()));
            main.Document.Save();
        }
        // The bytes are taken only after the using block has closed the package, so the saved
        // parts are in the stream.
        return ms.ToArray();
    }

    /// <summary>
    /// Creates an object of type 0 with the class, the title in property 0 and the given text
    /// values, plus one source file per docx; exactly one file makes it a single-file document, and
    /// zero or two files do not.
    /// </summary>
    private ObjVerEx Create(string title, int cls, (int, string)[] values, params (string name, byte[] content)[] files)
    {
        var props = new PropertyValues();
        // Property 100 holds the class as a lookup; index -1 appends the value to the collection.
        props.Add(-1, Value(100, MFDataType.MFDatatypeLookup, cls));
        foreach (var (pd, value) in new[] { (0, title) }.Concat(values))
            props.Add(-1, Value(pd, MFDataType.MFDatatypeText, value));
        var sources = new SourceObjectFiles();
        foreach (var (name, content) in files)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, content);
            // The file title is the name without its extension, and Read later looks files up by
            // that title, for example "letter" for "letter.docx".
            sources.AddFile(Path.GetFileNameWithoutExtension(name), "docx", path);
        }
        // The last argument checks the new object in, so the modules start from a checked-in
        // version 1.
        return new ObjVerEx(_vault, _vault.ObjectOperations.CreateNewObjectEx(0, props, sources, files.Length == 1, true));
    }

    private static PropertyValue Value(int pd, MFDataType type, object value)
    {
        var p = new PropertyValue { PropertyDef = pd };
        p.TypedValue.SetValue(type, value);
        return p;
    }

    /// <summary>
    /// Fetches the newest object version again, so a check sees changes committed after the given
    /// ObjVerEx was made.
    /// </summary>
    private ObjVerEx Latest(ObjVerEx obj) => new ObjVerEx(_vault, _vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true));

    private string Text(ObjVerEx obj, int pd)
    {
        var props = Latest(obj).Properties;
        // Gives the display text, or null when IndexOf reports no position above 0; tests use null
        // to mean the property was never set.
        return props.IndexOf(pd) > 0 ? props.SearchForProperty(pd).TypedValue.DisplayValue : null;
    }

    private WordprocessingDocument Read(ObjVerEx obj, string title)
    {
        // Single fails the test if no file or more than one file carries the title.
        var file = _vault.ObjectFileOperations.GetFiles(Latest(obj).ObjVer).Cast<ObjectFile>().Single(f => f.Title == title);
        var ms = new MemoryStream();
        // The vault stream is copied into memory because the using block closes it; the caller
        // disposes the returned document.
        using (var s = _vault.ObjectFileOperations.OpenFileForReading(file, _vault)) s.CopyTo(ms);
        return WordprocessingDocument.Open(ms, false);
    }

    /// <summary>
    /// Finds every object whose class (property 100) is Item; each read of the property builds a
    /// new Search.
    /// </summary>
    private Search Items => new Search
    {
        PropertyConditions = new List<ExtendedPropertyCondition> { new ExtendedPropertyCondition
        {
            Property = new MFIdentifier(100),
            Value = new TypedValueSetter { Mode = TypedValueSettingMode.StaticValue, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeLookup, Value = _item } }
        } }
    };

    #region Word reader

    /// <summary>
    /// Sets the rule's name, enables it and limits it to "*.docx" files, then places it as the only
    /// rule of group "G" in an enabled configuration.
    /// </summary>
    private void Read(ObjVerEx trigger, WordIntegrationsRule rule)
    {
        (rule.Name, rule.Enabled, rule.FilenameWildcardsConfig) = ("Import", true, new[] { "*.docx" });
        var config = new Modules.WordIntegration.Config.Configuration
        {
            Enabled = true,
            RuleGroups = new List<WordIntegrationRuleGroup> { new WordIntegrationRuleGroup { Name = "G", Rules = new List<WordIntegrationsRule> { rule } } }
        };
        var module = new WordIntegrationModule(null, config, new EnvironmentsConfiguration(), "WordJobTests", _vault, null);
        // The assertions that follow show that the rule still runs when it is called through
        // CommitRule.
        Assert.False(module.Enabled);   // licence gate closed
        // The object is addressed by its latest version in the form "(type-id-version)", for
        // example "(0-5-1)" for version 1 of document 5.
        var t = Latest(trigger).ObjVer;
        // Commits rule "Import" for that object in the External context, as after a check-in
        // event.
        module.CommitRule(_vault, $"({t.Type}-{t.ID}-{t.Version})", null, "Import", Common.ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
    }

    [Fact]
    public void TableRowsUpdateTheMatchedItemAndCreateTheUnmatchedOne()
    {
        // Alpha already has Code A1 and Qty 1; the order's table has a header row and rows A1/5
        // and B2/7.
        var alpha = Create("Alpha", _item, new[] { (_code, "A1"), (_qty, "1") });
        var order = Create("Order", 0, new (int, string)[0], ("order.docx", Docx("H",
            Table("Items", new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "B2", "7" }))));

        // A row matches an item when the value for the Code property equals that item's Code.
        var byCode = new ColumnStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(order, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            // ColumnNamesInFirstRow marks the Code/Qty row as the header, and only tables whose
            // title matches "Item*" are read.
            Name = "Rows", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true,
            TargetSearch = new[] { Items }, ColumnMatchTargetConfig = new[] { new ColumnMatchTargetObjBy { ColumnStatusFieldPropertyCondition = new[] { byCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 1, WordColumn = 2, Property = new MFIdentifier(_qty) }
            },
            CreateIfNotExists = true, ObjType = new MFIdentifier(0), NewObjectClass = new MFIdentifier(_item)
        } } });

        // The A1 row updates Alpha's Qty from 1 to 5.
        Assert.Equal("5", Text(alpha, _qty));
        // The search now finds Alpha plus exactly one other item, the one made for row B2.
        var created = Items.Find(order).Single(o => o.ID != alpha.ID);
        Assert.Equal(("B2", "7"), (Text(created, _code), Text(created, _qty)));
    }

    [Fact]
    public void AnItemWithoutTheMatchPropertyIsNotMatchedAndTheOtherIsUpdated()
    {
        var alpha = Create("Alpha", _item, new[] { (_code, "A1"), (_qty, "1") });
        // Bare is an Item with no Code value, so the Code condition cannot match it.
        var bare = Create("Bare", _item, new (int, string)[0]);
        var order = Create("Order", 0, new (int, string)[0], ("order.docx", Docx("H",
            Table("Items", new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "B2", "7" }))));

        var byCode = new ColumnStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(order, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            Name = "Rows", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true,
            TargetSearch = new[] { Items }, ColumnMatchTargetConfig = new[] { new ColumnMatchTargetObjBy { ColumnStatusFieldPropertyCondition = new[] { byCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 1, WordColumn = 2, Property = new MFIdentifier(_qty) }
            }
        } } });

        // Without CreateIfNotExists the unmatched B2 row creates nothing, and Alpha still takes 5
        // from row A1.
        Assert.Equal("5", Text(alpha, _qty));
        // Bare was not given B2's quantity, so its Qty stays unset.
        Assert.Null(Text(bare, _qty));
    }

    [Fact]
    public void HorizontalTableWithMoreItemsThanRowsUpdatesTheMatchedItem()
    {
        var alpha = Create("Alpha", _item, new[] { (_code, "A1"), (_qty, "1") });
        // Horizontal layout: row 1 is the header, row 2 holds the codes A1, B2, C3 and row 3 the
        // quantities 5, 7, 9, so each column describes one item.
        var order = Create("Order", 0, new (int, string)[0], ("order.docx", Docx("H",
            Table("Items", new[] { "First", "Second", "Third" }, new[] { "A1", "B2", "C3" }, new[] { "5", "7", "9" }))));

        // Horizontal tables use the row-based match types in place of the column ones used for
        // vertical tables.
        var byCode = new RowStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(order, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            Name = "Rows", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true, IsVertical = false,
            TargetSearch = new[] { Items }, RowMatchTargetConfig = new[] { new RowMatchTargetObjBy { RowStatusFieldPropertyCondition = new[] { byCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 2, WordColumn = 1, Property = new MFIdentifier(_qty) }
            }
        } } });

        // Only A1 has an item, so only Alpha changes; B2 and C3 match nothing and nothing is
        // created for them.
        Assert.Equal("5", Text(alpha, _qty));
    }

    [Fact]
    public void AnItemMatchedByTwoRowsTakesTheFirstRow()
    {
        var alpha = Create("Alpha", _item, new[] { (_code, "A1"), (_qty, "1") });
        // Both data rows carry code A1, with quantities 5 and 7.
        var order = Create("Order", 0, new (int, string)[0], ("order.docx", Docx("H",
            Table("Items", new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "A1", "7" }))));

        var byCode = new ColumnStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(order, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            Name = "Rows", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true,
            TargetSearch = new[] { Items }, ColumnMatchTargetConfig = new[] { new ColumnMatchTargetObjBy { ColumnStatusFieldPropertyCondition = new[] { byCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 1, WordColumn = 2, Property = new MFIdentifier(_qty) }
            }
        } } });

        // Alpha ends with 5, so the first matching row wins over the later one.
        Assert.Equal("5", Text(alpha, _qty));
    }

    [Fact]
    public void AValueListCellMappedByItemNameSetsTheItemOfThatName()
    {
        // A value list Color with items Red and Blue, and a lookup property Color over it.
        int colors = _vault.ValueListOperations.AddValueListAdmin(new ObjTypeAdmin { ObjectType = new ObjType { NameSingular = "Color", NamePlural = "Colors" } }).ObjectType.ID;
        _vault.ValueListItemOperations.AddValueListItem(colors, new ValueListItem { Name = "Red" });
        int blue = _vault.ValueListItemOperations.AddValueListItem(colors, new ValueListItem { Name = "Blue" }).ID;
        var pd = new PropertyDefAdmin();
        (pd.PropertyDef.Name, pd.PropertyDef.DataType, pd.PropertyDef.ValueList) = ("Color", MFDataType.MFDatatypeLookup, colors);
        int color = _vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        var alpha = Create("Alpha", _item, new[] { (_code, "A1") });
        var order = Create("Order", 0, new (int, string)[0], ("order.docx", Docx("H",
            Table("Items", new[] { "Code", "Color" }, new[] { "A1", "Blue" }, new[] { "B2", "Red" }))));

        var byCode = new ColumnStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(order, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            Name = "Rows", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true,
            TargetSearch = new[] { Items }, ColumnMatchTargetConfig = new[] { new ColumnMatchTargetObjBy { ColumnStatusFieldPropertyCondition = new[] { byCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 1, WordColumn = 2, Property = new MFIdentifier(color), MappingValueType = WordValueType.ValueListItem, MapValueListLookupBy = ValueListLookupResultType.ValueListItemName }
            }
        } } });

        // Compares the lookup's item ID, not its display text.
        Assert.Equal(blue, Latest(alpha).Properties.SearchForProperty(color).TypedValue.GetLookupID());
    }

    [Fact]
    public void AnItemFoundByTwoTargetSearchesIsUpdatedInBothTableDirections()
    {
        // Alpha is updated from a vertical table and Beta from a horizontal one, and C3 exists in
        // neither run.
        var alpha = Create("Alpha", _item, new[] { (_code, "A1"), (_qty, "1") });
        var beta = Create("Beta", _item, new[] { (_code, "B2"), (_qty, "2") });
        var rows = Create("Rows", 0, new (int, string)[0], ("rows.docx", Docx("H",
            Table("Items", new[] { "Code", "Qty" }, new[] { "A1", "5" }, new[] { "C3", "9" }))));
        var columns = Create("Columns", 0, new (int, string)[0], ("columns.docx", Docx("H",
            Table("Items", new[] { "First", "Second" }, new[] { "B2", "C3" }, new[] { "7", "9" }))));

        var byCode = new ColumnStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(rows, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            Name = "Rows", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true,
            TargetSearch = new[] { Items, Items }, ColumnMatchTargetConfig = new[] { new ColumnMatchTargetObjBy { ColumnStatusFieldPropertyCondition = new[] { byCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 1, WordColumn = 2, Property = new MFIdentifier(_qty) }
            }
        } } });
        // The second document is horizontal, so it uses the row-based match type.
        var byRowCode = new RowStatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(_code) };
        Read(columns, new WordIntegrationsRule { Word2MFilesAction = new[] { new Word2MFilesAction
        {
            Name = "Columns", ActionType = ActionType.Range, TablesWildcards = new[] { "Item*" }, ColumnNamesInFirstRow = true, IsVertical = false,
            TargetSearch = new[] { Items, Items }, RowMatchTargetConfig = new[] { new RowMatchTargetObjBy { RowStatusFieldPropertyCondition = new[] { byRowCode } } },
            WordMappingsConfig = new[]
            {
                new Word2MFMapping { WordRow = 1, WordColumn = 1, Property = new MFIdentifier(_code) },
                new Word2MFMapping { WordRow = 2, WordColumn = 1, Property = new MFIdentifier(_qty) }
            }
        } } });

        // Each item still gets exactly the value of its own row or column despite being found
        // twice.
        Assert.Equal("5", Text(alpha, _qty));
        Assert.Equal("7", Text(beta, _qty));
    }

    [Fact]
    public void ARuleSavedWithoutFilenameWildcardsLoadsAndTakesEveryFile()
    {
        // Loads a saved configuration whose rule has no filename wildcards at all.
        var config = MFiles.VAF.SecureConfigurationManager<Modules.WordIntegration.Config.Configuration>.Deserialize(
            "{ \"RuleGroups\": [ { \"Name\": \"G\", \"Rules\": [ { \"Name\": \"Import\" } ] } ] }");

        // FilenameWildcards gives "*" for such a rule, so every file is taken.
        Assert.Equal(new[] { "*" }, config.RuleGroups.Single().Rules.Single().FilenameWildcards);
    }

    [Fact]
    public void BookmarkGoesIntoTheSourceAndAFailingReadIsWrittenToTheErrorProperty()
    {
        // The document has only a bookmark "Customer" around the text "ACME Ltd".
        var order = Create("Order", 0, new (int, string)[0], ("order.docx", Docx("H", Bookmark("Customer", "ACME Ltd"))));
        // SourceObject mode writes the value back onto the triggering object, and "Cust*" matches
        // the bookmark name.
        var action = new Word2MFilesAction
        {
            Name = "Customer", ActionType = ActionType.Property, ValueType = WordValueType.SimpleValue, SimpleProperty = new MFIdentifier(_customer),
            MapMode = CopyModeExt.SourceObject, LookupType = WordLookupType.Bookmark, BookmarksWildcards = new[] { "Cust*" }
        };
        // With Continue and an error property, a failing action is recorded on the object rather
        // than ending the run.
        var rule = new WordIntegrationsRule { Word2MFilesAction = new[] { action }, ErrorProperty = new MFIdentifier(_error), ErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Continue };
        Read(order, rule);
        Assert.Equal("ACME Ltd", Text(order, _customer));
        // After the successful read the error property is empty or unset.
        Assert.True(string.IsNullOrEmpty(Text(order, _error)));

        // A cell lookup without table wildcards: the reader throws, the action's error goes to the error property.
        (action.LookupType, action.SimpleProperty) = (WordLookupType.Cell, new MFIdentifier(_code));
        // The cell lookup has no table wildcards and the document has no table, so this read
        // fails.
        Read(order, rule);
        Assert.True(string.IsNullOrEmpty(Text(order, _code)));
        // The recorded error names the failing action.
        Assert.Contains("action Customer", Text(order, _error));
    }

    #endregion

    #region Word writer

    /// <summary>
    /// Subclass that exposes the protected RunAction; its configuration is enabled, but the
    /// module's Enabled stays false.
    /// </summary>
    private class Writer : WordWriterModule
    {
        public Writer(Vault vault) : base(null, new Modules.WordWriter.Config.Configuration { Enabled = true }, new EnvironmentsConfiguration(), "WordJobTests", vault, null) { }
        public bool Run(FileBasedRule rule, FileActionConfig action, ObjID obj, Vault vault) => RunAction(rule, action, obj, vault);
    }

    /// <summary>
    /// Enables the action, wraps it in a rule that acts on the source object's file of that exact
    /// name, and returns what RunAction reports.
    /// </summary>
    private bool Write(ObjVerEx obj, WordWriterFileActionConfig action, string file)
    {
        action.Enabled = true;
        var rule = new WordWriterRule { Name = "Write", Enabled = true, SourceMode = CopyModeExt.SourceObject, FilenameWildcardsConfig = new[] { file }, WordFileActions = new[] { action } };
        var writer = new Writer(_vault);
        Assert.False(writer.Enabled);   // licence gate closed
        return writer.Run(rule, action, obj.ObjID, _vault);
    }

    [Fact]
    public void MFilesValuesGoIntoTheBookmarkAndTheTableCell()
    {
        // Letter 7 has Customer ACME Ltd, a bookmark holding "placeholder" and a Summary table
        // whose only row is "Title", "?".
        var letter = Create("Letter 7", 0, new[] { (_customer, "ACME Ltd") }, ("letter.docx", Docx("H",
            Bookmark("Customer", "placeholder"), Table("Summary", new[] { "Title", "?" }))));
        Assert.True(Write(letter, new WordWriterFileActionConfig
        {
            Action = FileActionType.InsertMFilesValues,
            InsertMFilesValues = new InsertMFilesValuesSettingsConfig { InsertMFilesValues = new[]
            {
                new InsertMFilesValuesConfig { WordLookupType = WordLookupType.Bookmark, WordBookmark = "Customer", CellValue = $"%PROPERTY_{_customer}%" },
                new InsertMFilesValuesConfig { WordLookupType = WordLookupType.Cell, WordTable = "Summary", WordRow = 1, WordColumn = 2, CellValue = "%PROPERTY_0%" }
            } }
        }, "letter.docx"));
        // Version 2 shows that the write produced one new object version.
        Assert.Equal(2, Latest(letter).ObjVer.Version);
        // Files are looked up by title without extension, as stored by Create.
        using var doc = Read(letter, "letter");
        var body = doc.MainDocumentPart.Document.Body;
        Assert.Contains("ACME Ltd", body.InnerText);
        Assert.DoesNotContain("placeholder", body.InnerText);
        // The second cell, formerly "?", now holds the title.
        Assert.Equal("Letter 7", body.Descendants<W.TableCell>().ElementAt(1).InnerText);
    }

    [Fact]
    public void SearchResultsReplaceThePlaceholderTable()
    {
        // Two items, Bolt with Qty 3 and Nut with Qty 8, for the Items search to find.
        Create("Bolt", _item, new[] { (_qty, "3") });
        Create("Nut", _item, new[] { (_qty, "8") });
        // The Lines table holds only a placeholder cell, which the export replaces.
        var report = Create("Report", 0, new (int, string)[0], ("report.docx", Docx("H", P("Stock:"), Table("Lines", new[] { "placeholder" }))));
        Assert.True(Write(report, new WordWriterFileActionConfig
        {
            Action = FileActionType.InsertTable,
            InsertTable = new InsertTableSettingsConfig { InsertTables = new[] { new InsertTableActionConfig
            {
                // Exports property 0 (the name) and Qty for each object the Items search finds.
                TableName = "Lines",
                TableData = new ExportData<PropertyForExport>
                {
                    ObjectsForExport = new TargetObject { FindTargets = FindTargetsType.ViaSearch, Search = new[] { Items } },
                    PropertiesForExport = new List<PropertyForExport>
                    {
                        new PropertyForExport { Type = PropertyForExportType.Property, Property = new MFIdentifier(0) },
                        new PropertyForExport { Type = PropertyForExportType.Property, Property = new MFIdentifier(_qty) }
                    }
                }
            } } }
        }, "report.docx"));
        using var doc = Read(report, "report");
        // Each row is flattened into its cell texts joined by "|", for example "Bolt|3".
        var rows = doc.MainDocumentPart.Document.Body.Descendants<W.TableRow>().Select(r => string.Join("|", r.Descendants<W.TableCell>().Select(c => c.InnerText))).ToList();
        Assert.Equal(3, rows.Count);   // header + two items
        Assert.Contains("Bolt|3", rows);
        Assert.Contains("Nut|8", rows);
        // The placeholder row is gone and does not remain beside the exported rows.
        Assert.DoesNotContain("placeholder", doc.MainDocumentPart.Document.Body.InnerText);
    }

    [Fact]
    public void ReplaceHeaderFooterReachesRunActionAndAnActionWithoutTypeIsRejected()
    {
        // The object has two files, letter.docx and template.docx, so the template comes from the
        // same object.
        var letter = Create("Letter", 0, new (int, string)[0], ("letter.docx", Docx("Old header", P("Body"))), ("template.docx", Docx("Company header", P("T"))));
        Assert.True(Write(letter, new WordWriterFileActionConfig
        {
            Action = FileActionType.ReplaceHeaderFooter,
            ReplaceHeaderFooter = new ReplaceHeaderFooterSettingsConfig { ReplaceHeaderFooter = new[] { new ReplaceHeaderFooterActionConfig
            {
                // A Source template is chosen among the object's own files by the wildcard.
                ReplaceHeaderFooterType = Modules.WordWriter.Enums.ReplaceHeaderFooterType.Header,
                Template = new Template { TemplateType = TemplateType.Source, TemplateFilenameWildcard = "template.docx" }
            } } }
        }, "letter.docx"));
        using (var doc = Read(letter, "letter"))
        {
            // The only header text left is the template's, so the old header has been replaced.
            Assert.Equal("Company header", string.Concat(doc.MainDocumentPart.HeaderParts.Select(h => h.Header.InnerText)));
            // The body is unchanged by the header replacement.
            Assert.Equal("Body", doc.MainDocumentPart.Document.Body.InnerText);
        }

        // No action type: no settings, and the factory refuses the action.
        Assert.Throws<ArgumentException>(() => Write(letter, new WordWriterFileActionConfig(), "letter.docx"));
    }

    #endregion
}
