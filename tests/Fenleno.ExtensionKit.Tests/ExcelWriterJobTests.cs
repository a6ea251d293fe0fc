/*
 * Checks how an Excel writer rule's cell actions are turned into document versions, using a nested
 * module subclass that calls the protected RunActions directly. The test puts a one-sheet workbook
 * into a new document, then runs the same rule twice on it, first in SingleVersion and then in
 * MultiVersion mode. After each run it reads the latest version's file back with ClosedXML. It
 * checks the version number and the cell texts, so that both runs and their order share one
 * document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells;

namespace Fenleno.ExtensionKit.Tests;

// Fenleno.ExtensionKit.Modules.ExcelWriter on Fenleno.ExtensionKit.Module's RunActions: the rule's actions run below the closed licence gate at RunActions, the step the
// file-based rule execution takes for each rule.
public class ExcelWriterJobTests
{
    /// <summary>
    /// Subclass whose only job is to reach the module's RunActions from the test.
    /// </summary>
    private class Writer : ExcelWriterModule
    {
        /// <summary>
        /// The configuration sets Enabled = true, but the test still expects writer.Enabled to be
        /// false.
        /// </summary>
        public Writer(Vault vault) : base(null, new Modules.ExcelWriter.Config.Configuration { Enabled = true }, new EnvironmentsConfiguration(), "ExcelWriterJobTests", vault, null) { }
        public bool Run(ExcelWriterRule rule, ObjID obj, Vault vault) => RunActions(rule, rule.FileActions.ToList(), obj, vault, new List<ObjID> { obj }, null, null);
    }

    /// <summary>
    /// Builds one enabled cell action that writes value into row 1 of the given column on Sheet1.
    /// The value can hold a placeholder such as %PROPERTY_0%.
    /// </summary>
    private static ExcelWriterFileActionConfig Cell(string column, string value) => new ExcelWriterFileActionConfig
    {
        Enabled = true, MapMode = CopyModeExt.SourceObject, Action = FileActionType.Cell,
        Cell = new CellSettingsConfig { Cell = new[] { new CellConfig { CellActionType = CellActionType.Cell, Sheet = "Sheet1", Column = column, Row = 1, CellValue = value } } }
    };

    [Fact]
    public void SingleVersionPutsBothCellActionsIntoOneNewVersionAndMultiVersionMakesOneEach()
    {
        var vault = new Vault("Excel writer vault", "{0F0F0F0F-0000-0000-0000-000000000954}");
        // A unique temp name means parallel or repeated runs never share a workbook.
        var path = Path.Combine(Path.GetTempPath(), "sheet-" + Guid.NewGuid().ToString("N") + ".xlsx");
        // Writes A1 so the saved workbook has a real Sheet1 for the cell actions to open.
        using (var wb = new XLWorkbook()) { wb.AddWorksheet("Sheet1").Cell("A1").Value = "Sheet"; wb.SaveAs(path); }
        var props = new PropertyValues();
        // Property 100 is a lookup set to 0, and property 0 is the text "Sheet 9", which
        // %PROPERTY_0% later writes into B1.
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, "Sheet 9") })
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var files = new SourceObjectFiles();
        files.AddFile("sheet", "xlsx", path);
        // Creates and checks in the document as version 1, holding the workbook as its only file.
        var doc = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, true, true));
        // The vault object keeps its own copy of the content, so the temp file can go at once.
        // Sheet reads the workbook back from the vault.
        File.Delete(path);

        var writer = new Writer(vault);
        Assert.False(writer.Enabled);   // licence gate closed
        var rule = new ExcelWriterRule { Name = "Two cells", Enabled = true, FilenameWildcardsConfig = new EkPlaceholderText[] { "*.xlsx" },
            ActionExecutionMode = ActionExecutionMode.SingleVersion, ExcelFileActions = new[] { Cell("B", "%PROPERTY_0%"), Cell("C", "second") } };
        // SingleVersion: both actions, B and C, should land in one new version.
        Assert.True(writer.Run(rule, doc.ObjID, vault));

        // Reads the single file of the latest version into memory and opens Sheet1. Single()
        // throws if a run leaves zero or several files.
        IXLWorksheet Sheet(out int version)
        {
            var latest = vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true);
            version = latest.Version;
            var ms = new MemoryStream();
            using (var s = vault.ObjectFileOperations.OpenFileForReading(vault.ObjectFileOperations.GetFiles(latest).Cast<ObjectFile>().Single(), vault)) s.CopyTo(ms);
            return new XLWorkbook(ms).Worksheet("Sheet1");
        }
        var sheet = Sheet(out var single);
        // Version 1 + 1 = 2: both actions went into one version, and %PROPERTY_0% was resolved to
        // "Sheet 9".
        Assert.Equal((2, "Sheet 9", "second"), (single, sheet.Cell("B1").GetString(), sheet.Cell("C1").GetString()));

        // MultiVersion (the default) runs each action through RunAction: two more versions.
        rule.ActionExecutionMode = ActionExecutionMode.MultiVersion;
        rule.ExcelFileActions = new[] { Cell("D", "third"), Cell("E", "fourth") };
        // The second run adds D and E on top of version 2.
        Assert.True(writer.Run(rule, doc.ObjID, vault));
        sheet = Sheet(out var multi);
        // Version 2 + 2 actions = 4. B1 still reads "Sheet 9", which shows each version kept the
        // earlier writes.
        Assert.Equal((4, "Sheet 9", "third", "fourth"), (multi, sheet.Cell("B1").GetString(), sheet.Cell("D1").GetString(), sheet.Cell("E1").GetString()));
    }
}
