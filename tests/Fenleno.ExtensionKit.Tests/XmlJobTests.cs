using System;
using System.IO;
using System.Linq;
using System.Xml;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.AddElement;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.RemoveElement;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Enums;
using Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions;

namespace Fenleno.ExtensionKit.Tests;

// Part 046's file actions (the module, XmlProcessingModule, stays out of the build with its data-extraction helpers):
// each action runs on the rule's files of the object and checks in one new version, as the module's RunAction does
// below the licence gate.
public class XmlJobTests
{
    [Fact]
    public void AddElementThenRemoveElementRewriteTheMatchingXmlFileInTwoVersions()
    {
        var vault = new Vault("Xml vault", "{0F0F0F0F-0000-0000-0000-000000000946}");
        var dir = Path.Combine(Path.GetTempPath(), "xml-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "order.xml"), "<order><id>7</id><note>old</note></order>");
        File.WriteAllText(Path.Combine(dir, "other.xml"), "<other/>");
        var props = new PropertyValues();
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, "order") })
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var files = new SourceObjectFiles();
        files.AddFile("order", "xml", Path.Combine(dir, "order.xml"));
        files.AddFile("other", "xml", Path.Combine(dir, "other.xml"));
        var doc = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, false, true));
        Directory.Delete(dir, true);

        // The rule's wildcard is expanded on the object ("%PROPERTY_0%.xml" -> order.xml), so other.xml is left alone.
        var rule = new XmlProcessingRule { Name = "Order xml", Enabled = true, FilenameWildcardsConfig = new EkPlaceholderText[] { "%PROPERTY_0%.xml" } };
        var wildcards = rule.GetFilenameWildcards(doc).ToList();
        Assert.Equal(new[] { "order.xml" }, wildcards);
        var config = new Configuration();

        var add = new AddElementAction(new[] { new AddElementActionConfig { Placement = XmlElementPlacement.AddAfterElement, XPath = "/order/id", XmlBody = "<status>new</status>" } }, wildcards, config);
        var v2 = add.ExecuteAction(rule, doc.ObjID, vault, rule.ApplyChangesTo, "Xml Processing");
        var remove = new RemoveElementAction(new[] { new RemoveElementActionConfig { XPath = "//note" } }, wildcards, config);
        var v3 = remove.ExecuteAction(rule, doc.ObjID, vault, rule.ApplyChangesTo, "Xml Processing");

        string Read(ObjVer ver, string title)
        {
            var file = vault.ObjectFileOperations.GetFiles(ver).Cast<ObjectFile>().Single(f => f.Title == title);
            using var s = new StreamReader(vault.ObjectFileOperations.OpenFileForReading(file, vault));
            var xml = new XmlDocument();
            xml.LoadXml(s.ReadToEnd());
            return xml.DocumentElement.OuterXml;
        }
        Assert.Equal((2, "<order><id>7</id><status>new</status><note>old</note></order>"), (v2.Version, Read(v2, "order")));
        Assert.Equal((3, "<order><id>7</id><status>new</status></order>", "<other />"), (v3.Version, Read(v3, "order"), Read(v3, "other")));
    }
}
