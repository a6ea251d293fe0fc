/*
 * Builds vault objects that carry XML files, then runs the XML processing module on them and
 * checks the results. Each test writes its XML to a temporary path, attaches it to a new object
 * and then deletes the temporary file, so every later read goes through the vault's file
 * operations. Add-element and remove-element actions run one after another on the same object, and
 * each returns the next version. Data extraction and multi-target runs go through a small subclass
 * that exposes the module's protected entry points. The assertions read the latest version's
 * properties, files or search results, so they depend on each step checking its changes in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using MFilesAPI.Extensions;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.XmlProcessing;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.AddElement;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.RemoveElement;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Enums;
using Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions;

namespace Fenleno.ExtensionKit.Tests;

// Fenleno.ExtensionKit.Modules.XmlProcessing: the file actions run on the rule's files of the object and check in one new version, as the module's
// RunAction does below the licence gate; a rule in Extract mode runs XmlProcessingModule.ExecuteDataExtraction, the
// step Fenleno.ExtensionKit.Module's rule execution takes for it.
public class XmlJobTests
{
    /// <summary>
    /// Subclass that only opens up the module's protected ExecuteDataExtraction and RunActions.
    /// When no targets are passed, Extract falls back to the source object as its single target.
    /// </summary>
    private class Xml : XmlProcessingModule
    {
        public Xml(Vault vault) : base(null, new Configuration { Enabled = true }, new EnvironmentsConfiguration(), "XmlJobTests", vault, null) { }
        public bool Extract(XmlProcessingRule rule, ObjID obj, Vault vault, params ObjID[] targets) =>
            ExecuteDataExtraction(rule, rule.DataExtraction, obj, vault, targets.Any() ? targets.ToList() : new List<ObjID> { obj }, null, null);
        /// <summary>
        /// Run passes the rule's XML actions as a FileActionConfig list and keeps the trigger apart
        /// from the targets. The targets list may contain the trigger again, as in the multi-target
        /// test.
        /// </summary>
        public bool Run(XmlProcessingRule rule, ObjID trigger, Vault vault, params ObjID[] targets) =>
            RunActions(rule, rule.XmlFileActions.ToList<FileActionConfig>(), trigger, vault, targets.ToList(), null, null);
    }

    [Fact]
    public void AddElementThenRemoveElementRewriteTheMatchingXmlFileInTwoVersions()
    {
        var vault = new Vault("Xml vault", "{0F0F0F0F-0000-0000-0000-000000000946}");
        var dir = Path.Combine(Path.GetTempPath(), "xml-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // order.xml has a note after id, so both the add and the remove have something to act on.
        // other.xml shows that a file outside the wildcard stays as it was.
        File.WriteAllText(Path.Combine(dir, "order.xml"), "<order><id>7</id><note>old</note></order>");
        File.WriteAllText(Path.Combine(dir, "other.xml"), "<other/>");
        var props = new PropertyValues();
        // Property 100 (class) is set as a lookup to 0, and property 0 (name or title) is set to
        // order. That name is what %PROPERTY_0% later expands to.
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, "order") })
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var files = new SourceObjectFiles();
        files.AddFile("order", "xml", Path.Combine(dir, "order.xml"));
        files.AddFile("other", "xml", Path.Combine(dir, "other.xml"));
        // The first false makes this a multi-file object, since it carries two files. The second
        // argument checks the object in.
        var doc = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, false, true));
        // The folder can be removed here because every read below goes through the vault, not the
        // local paths.
        Directory.Delete(dir, true);

        // The rule's wildcard is expanded on the object ("%PROPERTY_0%.xml" -> order.xml), so other.xml is left alone.
        var rule = new XmlProcessingRule { Name = "Order xml", Enabled = true, FilenameWildcardsConfig = new EkPlaceholderText[] { "%PROPERTY_0%.xml" } };
        var wildcards = rule.GetFilenameWildcards(doc).ToList();
        Assert.Equal(new[] { "order.xml" }, wildcards);
        var config = new Configuration();

        // AddAfterElement places the body right after the element that /order/id selects, which
        // puts it before note. The action receives the wildcards already expanded and a fresh
        // Configuration.
        var add = new AddElementAction(new[] { new AddElementActionConfig { Placement = XmlElementPlacement.AddAfterElement, XPath = "/order/id", XmlBody = "<status>new</status>" } }, wildcards, config);
        // Each ExecuteAction returns the version it checked in. So v2 is the add, and v3 is the
        // remove built on top of it.
        var v2 = add.ExecuteAction(rule, doc.ObjID, vault, rule.ApplyChangesTo, "Xml Processing");
        var remove = new RemoveElementAction(new[] { new RemoveElementActionConfig { XPath = "//note" } }, wildcards, config);
        var v3 = remove.ExecuteAction(rule, doc.ObjID, vault, rule.ApplyChangesTo, "Xml Processing");

        // Loads the file into XmlDocument and returns only the document element's markup, so an
        // XML declaration or formatting does not affect the comparison. Single by title throws if
        // the version holds no file, or several files, with that title.
        string Read(ObjVer ver, string title)
        {
            var file = vault.ObjectFileOperations.GetFiles(ver).Cast<ObjectFile>().Single(f => f.Title == title);
            using var s = new StreamReader(vault.ObjectFileOperations.OpenFileForReading(file, vault));
            var xml = new XmlDocument();
            xml.LoadXml(s.ReadToEnd());
            return xml.DocumentElement.OuterXml;
        }
        // Version 2 has status between id and note. Version 3 has lost note, and other, which lies
        // outside the wildcard, is still the empty element that XmlDocument writes as <other />.
        Assert.Equal((2, "<order><id>7</id><status>new</status><note>old</note></order>"), (v2.Version, Read(v2, "order")));
        Assert.Equal((3, "<order><id>7</id><status>new</status></order>", "<other />"), (v3.Version, Read(v3, "order"), Read(v3, "other")));
    }

    [Fact]
    public void DataExtractionSetsTheNameFromTheXmlAndAddsTheFileItCarries()
    {
        var vault = new Vault("Xml extraction vault", "{0F0F0F0F-0000-0000-0000-000000000947}");
        var path = Path.Combine(Path.GetTempPath(), "in-" + Guid.NewGuid().ToString("N") + ".xml");
        // The attachment carries its MIME type next to the Base64 content, which encodes the UTF-8
        // bytes of hello.
        File.WriteAllText(path, "<order><customer>ACME Corp</customer><attachment><mime>text/plain</mime><content>"
            + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("hello")) + "</content></attachment></order>");
        var props = new PropertyValues();
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, "order") })
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var files = new SourceObjectFiles();
        files.AddFile("in", "xml", path);
        var doc = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, false, true));
        File.Delete(path);

        var xml = new Xml(vault);
        Assert.False(xml.Enabled);   // licence gate closed
        // The rule sets property 0 from /order/customer and saves the Base64 content as a file
        // titled note. With InferFileExtension on, the extension follows the MIME type read
        // through MimeTypeXPath, so text/plain gives txt.
        var rule = new XmlProcessingRule { Name = "Order data", Enabled = true, XmlOperationMode = XmlOperationMode.Extract,
            DataExtraction = new DataExtractionConfig { SetPropertiesAndFiles = new Common.Config.Xml.SetPropertiesAndFiles {
                SetProperties = new[] { new Common.Config.Xml.TargetProperty { Property = 0, SetFromXml = true, XPath = "/order/customer", ResultType = MFilesPropertyType.SimpleValue } },
                SaveFiles = new[] { new Common.Config.Xml.File { FileXPath = "/order/attachment/content", FileRepresentation = FileRepresentation.Base64,
                    FilenameType = Common.Config.Http.XmlFilenameType.Static, Filename = "note", InferFileExtension = true, MimeTypeXPath = "/order/attachment/mime" } } } } };
        // No targets are given, so Extract uses the source object as its only target. The call
        // still succeeds while the gate is closed.
        Assert.True(xml.Extract(rule, doc.ObjID, vault));

        var latest = vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true);
        var note = vault.ObjectFileOperations.GetFiles(latest).Cast<ObjectFile>().Single(f => f.Title == "note");
        using var s = new StreamReader(vault.ObjectFileOperations.OpenFileForReading(note, vault));
        // The latest version holds the name ACME Corp and a new note.txt file containing the
        // decoded text hello.
        Assert.Equal(("ACME Corp", "txt", "hello"), (new ObjVerEx(vault, latest).GetPropertyText(0), note.Extension, s.ReadToEnd()));
    }

    /// <summary>
    /// Creates a checked-in multi-file object named order with one file titled order. The file
    /// holds the given bytes exactly as passed, so tests can supply malformed XML or a leading byte
    /// order mark. The temporary file is deleted once the object exists.
    /// </summary>
    static ObjVerEx XmlObject(Vault vault, byte[] content)
    {
        var path = Path.Combine(Path.GetTempPath(), "in-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllBytes(path, content);
        var props = new PropertyValues();
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, "order") })
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var files = new SourceObjectFiles();
        files.AddFile("order", "xml", path);
        var doc = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, false, true));
        File.Delete(path);
        return doc;
    }

    [Fact]
    public void AddElementAfterTheTargetKeepsTheOrderOfABodyWithSeveralElements()
    {
        var vault = new Vault("Xml order vault", "{0F0F0F0F-0000-0000-0000-000000000948}");
        var doc = XmlObject(vault, System.Text.Encoding.UTF8.GetBytes("<order><id>7</id><note>old</note></order>"));
        var rule = new XmlProcessingRule { Name = "Order xml", Enabled = true, FilenameWildcardsConfig = new EkPlaceholderText[] { "order.xml" } };
        // The body holds two sibling elements. Both must land after id, in the order written, and
        // before note.
        var add = new AddElementAction(new[] { new AddElementActionConfig { Placement = XmlElementPlacement.AddAfterElement, XPath = "/order/id",
            XmlBody = "<status>new</status><by>desk</by>" } }, rule.GetFilenameWildcards(doc), new Configuration());
        var v2 = add.ExecuteAction(rule, doc.ObjID, vault, rule.ApplyChangesTo, "Xml Processing");

        var file = vault.ObjectFileOperations.GetFiles(v2).Cast<ObjectFile>().Single();
        using var s = new StreamReader(vault.ObjectFileOperations.OpenFileForReading(file, vault));
        var xml = new XmlDocument();
        xml.LoadXml(s.ReadToEnd());
        Assert.Equal("<order><id>7</id><status>new</status><by>desk</by><note>old</note></order>", xml.DocumentElement.OuterXml);
    }

    [Fact]
    public void DataExtractionReadsXmlFilesSavedWithAByteOrderMark()
    {
        var text = "<order><customer>ACME Corp</customer><attachment><mime>text/plain</mime><content>"
            + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("hello")) + "</content></attachment></order>";
        // Covers UTF-8 with its byte order mark and UTF-16 little-endian with its own. The
        // preamble is prepended by hand because GetBytes does not emit one.
        foreach (var encoding in new System.Text.Encoding[] { new System.Text.UTF8Encoding(true), System.Text.Encoding.Unicode })
        {
            var vault = new Vault("Xml BOM vault", "{0F0F0F0F-0000-0000-0000-000000000949}");
            var doc = XmlObject(vault, encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray());
            var rule = new XmlProcessingRule { Name = "Order data", Enabled = true, XmlOperationMode = XmlOperationMode.Extract,
                DataExtraction = new DataExtractionConfig { SetPropertiesAndFiles = new Common.Config.Xml.SetPropertiesAndFiles {
                    SetProperties = new[] { new Common.Config.Xml.TargetProperty { Property = 0, SetFromXml = true, XPath = "/order/customer", ResultType = MFilesPropertyType.SimpleValue } },
                    SaveFiles = new[] { new Common.Config.Xml.File { FileXPath = "/order/attachment/content", FileRepresentation = FileRepresentation.Base64,
                        FilenameType = Common.Config.Http.XmlFilenameType.Static, Filename = "note", InferFileExtension = true, MimeTypeXPath = "/order/attachment/mime" } } } } };
            Assert.True(new Xml(vault).Extract(rule, doc.ObjID, vault));

            var latest = vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true);
            var note = vault.ObjectFileOperations.GetFiles(latest).Cast<ObjectFile>().Single(f => f.Title == "note");
            using var s = new StreamReader(vault.ObjectFileOperations.OpenFileForReading(note, vault));
            // For both encodings the name and the decoded file content match, so parsing did not
            // stop on the leading byte order mark.
            Assert.Equal(("ACME Corp", "hello"), (new ObjVerEx(vault, latest).GetPropertyText(0), s.ReadToEnd()));
        }
    }

    [Fact]
    public void ATargetAfterAFailedOneGetsTheSuccessPropertiesOfItsOwnRun()
    {
        var vault = new Vault("Xml targets vault", "{0F0F0F0F-0000-0000-0000-000000000950}");
        // Adds a text property definition named Result, giving the success and error setters a
        // property of their own to write.
        var pd = new PropertyDefAdmin();
        pd.PropertyDef.Name = "Result";
        pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
        int result = vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        // The first object's XML lacks the closing order tag and cannot be parsed. The second
        // object's XML is well formed.
        var broken = XmlObject(vault, System.Text.Encoding.UTF8.GetBytes("<order><id>7</id>"));
        var good = XmlObject(vault, System.Text.Encoding.UTF8.GetBytes("<order><id>8</id></order>"));

        // Builds a setter that writes fixed text to Result. It applies only when the run ends the
        // given way, OnSuccess or OnError.
        PropertySetterBasedOnErrorHandling Set(Common.Config.Http.HttpResponseHandling when, string text) => new PropertySetterBasedOnErrorHandling { SetPropertyErrorHandling = when,
            StaticProperty = new PropertySetterWithUpdateBehavior { Property = new MFIdentifier(result), AdditionalProperty = true,
                Value = new TypedValueSetter { Mode = TypedValueSettingMode.Static, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeText, Value = text } } } };
        // With Continue, a failed target does not stop the next one. The single action adds status
        // after id, and the setters then record the outcome.
        var rule = new XmlProcessingRule { Name = "Orders", Enabled = true, ErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Continue,
            XmlFileActions = new[] { new XmlProcessingFileActionConfig { Name = "Add", Enabled = true, Action = XmlActionType.AddElement,
                AddElement = new AddElementSettingsConfig { AddElement = new[] { new AddElementActionConfig { Placement = XmlElementPlacement.AddAfterElement, XPath = "/order/id", XmlBody = "<status>new</status>" } } } } },
            SetProperties = new[] { Set(Common.Config.Http.HttpResponseHandling.OnSuccess, "done"), Set(Common.Config.Http.HttpResponseHandling.OnError, "failed") } };

        // The broken file fails on the first target; the second target's run succeeds on its own.
        Assert.False(new Xml(vault).Run(rule, good.ObjID, vault, broken.ObjID, good.ObjID));
        // Reads Result from the object's latest version.
        string Result(ObjVerEx obj) => new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true)).GetPropertyText(result);
        // The broken target gets failed and the good one gets done. Run returns false overall, yet
        // the good target's setter follows its own outcome rather than the failure before it.
        Assert.Equal(("failed", "done"), (Result(broken), Result(good)));
    }

    [Fact]
    public void DataExtractionWithSeveralTargetsCreatesEachObjectOfTheXmlOnce()
    {
        var vault = new Vault("Xml new objects vault", "{0F0F0F0F-0000-0000-0000-000000000951}");
        // The source holds two line elements, while the second target's XML holds none.
        var doc = XmlObject(vault, System.Text.Encoding.UTF8.GetBytes("<orders><line><name>Line A</name></line><line><name>Line B</name></line></orders>"));
        var other = XmlObject(vault, System.Text.Encoding.UTF8.GetBytes("<orders/>"));
        // SaveObjects creates one object per node matched by /orders/line, with Array cardinality.
        // Each object's name comes from /name read against that line, as the titles Line A and
        // Line B show.
        var rule = new XmlProcessingRule { Name = "Order lines", Enabled = true, XmlOperationMode = XmlOperationMode.Extract,
            DataExtraction = new DataExtractionConfig { SaveObjects = new[] { new Common.Config.Xml.XmlNewObjectRule { Name = "Line",
                ObjectCardinality = Common.Config.Http.ResultCardinality.Array, ObjectType = new MFIdentifier(0), ObjectClass = new MFIdentifier(0),
                DuplicateBehaviour = Common.Config.Http.Enums.HttpDuplicateBehavior.CreateNew, XPath = "/orders/line",
                SetPropertiesAndFiles = new Common.Config.Xml.SetPropertiesAndFiles { SetProperties = new[] {
                    new Common.Config.Xml.TargetProperty { Property = 0, SetFromXml = true, XPath = "/name", ResultType = MFilesPropertyType.SimpleValue } } } } } } };
        // The source object and a second object are both passed as targets. Even so, each line
        // object must appear exactly once in the search below.
        Assert.True(new Xml(vault).Extract(rule, doc.ObjID, vault, doc.ObjID, other.ObjID));

        // Titles are filtered to those starting with Line, so the source objects named order are
        // not counted. Sorting makes the comparison independent of creation order.
        var lines = new MFSearchBuilder(vault).FindEx().Select(o => o.Title).Where(t => t.StartsWith("Line")).OrderBy(t => t);
        Assert.Equal(new[] { "Line A", "Line B" }, lines);
    }
}
