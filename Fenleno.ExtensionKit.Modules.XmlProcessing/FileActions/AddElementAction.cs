using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.AddElement;
using Fenleno.VAF.Logging;
using System.Xml;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.HttpBodies;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions
{
    /// <summary>
    /// File action that holds a list of add-element configs; the base class supplies the filename
    /// wildcards and the module configuration.
    /// </summary>
    public class AddElementAction : FileAction
    {
        /// <summary>
        /// May be null, in which case no configs run but the file is still parsed and
        /// re-serialized.
        /// </summary>
        IEnumerable<AddElementActionConfig>? AddElementActionConfigs { get; }

        public AddElementAction(IEnumerable<AddElementActionConfig> addElementActionConfig, IEnumerable<string> sourceFilenameWildcards, Configuration config) : base(sourceFilenameWildcards, config)
        {
            AddElementActionConfigs = addElementActionConfig;
        }

        /// <summary>
        /// Takes ownership of objFileStream, which is disposed after loading; the returned
        /// MemoryStream belongs to the caller. Returns null without reading anything when the file
        /// or its stream is null.
        /// </summary>
        protected override Stream? ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer? sourceObj = null, ObjectFile? sourceFile = null)
        {
            ObjVerEx vaultObject = new(vault, obj);

            List<AddElementActionConfig> addActionConfigs = AddElementActionConfigs?.ToList() ?? new List<AddElementActionConfig>();

            if (objFile is null || objFileStream is null)
            {
                return null;
            }

            // The Operation scopes logging and tracing for this file, and the catch block marks it
            // failed before rethrowing.
            using (Operation op = new Operation(Log, $"Executing AddElementAction for file {objFile.GetNameForFileSystem()}", NLog.LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                try
                {
                    XmlDocument xmlDocument = new();

                    using (Stream stream = objFileStream)
                    {
                        xmlDocument.Load(stream);
                    }

                    // Built once from the loaded document and shared by every config's XPath
                    // query.
                    XmlNamespaceManager namespaceManager = XmlHelpers.CreateNamespaceManagerForDocument(xmlDocument);

                    foreach (AddElementActionConfig addElementActionConfig in addActionConfigs)
                    {
                        // A body that renders to empty or whitespace skips the whole config before
                        // its XPath is evaluated.
                        string body = GetBody(vault, addElementActionConfig.XmlBody, addElementActionConfig.XmlBodyVariables, vaultObject);

                        if (string.IsNullOrWhiteSpace(body))
                        {
                            continue;
                        }

                        // The expression is resolved against this vault object, so one config can
                        // target different nodes for different objects.
                        string? xPathExpression = addElementActionConfig.GetXPathExpression(vaultObject);

                        if (string.IsNullOrWhiteSpace(xPathExpression))
                        {
                            continue;
                        }

                        XmlNodeList? selectedNodes = xmlDocument.SelectNodes(xPathExpression, namespaceManager);

                        // Parsed once per config; each match gets fresh copies through ImportNode,
                        // so one fragment can be inserted at many matches.
                        XmlDocument? bodyDocument = CreateXmlFragmentWithNamespaces(body, xmlDocument);

                        // ToList takes a snapshot of the matches before the insertions below
                        // change the document.
                        foreach (XmlNode? node in selectedNodes.Cast<XmlNode?>().ToList())
                        {
                            // Reset to the target for each match, so each match starts its own
                            // after-chain right after itself; e.g. children A, B added after T
                            // give T, A, B.
                            XmlNode? insertAfterNode = node;
                            // Only the wrapper's direct children are iterated, so the wrapper
                            // itself is never inserted; a deep import copies each child with its
                            // descendants into the target document.
                            foreach (XmlNode child in bodyDocument.DocumentElement!.ChildNodes)
                            {
                                XmlNode importedNode = xmlDocument.ImportNode(child, true);
                                switch (addElementActionConfig.Placement)
                                {
                                    // Theoretically this should always be relevant, but we're enumerating the same set of values
                                    // the enum itself enumerates just to be on the safe side.
                                    case XmlElementPlacement.AddBeforeElement:
                                        if (node.ParentNode is null)
                                            throw new InvalidOperationException("Target node has no parent.");
                                        // Inserting every child before the same target keeps
                                        // fragment order; e.g. A then B before T gives A, B, T.
                                        node.ParentNode.InsertBefore(importedNode, node);
                                        break;
                                    case XmlElementPlacement.AddAfterElement:
                                        if (node.ParentNode is null)
                                            throw new InvalidOperationException("Target node has no parent.");
                                        // Each child is inserted after the previously inserted one,
                                        // so several fragment children keep their order.
                                        node.ParentNode.InsertAfter(importedNode, insertAfterNode);
                                        insertAfterNode = importedNode;
                                        break;
                                    case XmlElementPlacement.AddAsChildElement:
                                        // Appended after any existing children of the target, in
                                        // fragment order.
                                        node.AppendChild(importedNode);
                                        break;
                                    default:
                                        throw new InvalidOperationException($"Unsupported XmlElementPlacement value: {addElementActionConfig.Placement}");
                                }
                            }
                        }
                    }

                    // The output is UTF-8 without a byte order mark and indented, so whitespace
                    // layout can differ from the input.
                    var resultStream = new MemoryStream();
                    var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
                    using (var writer = XmlWriter.Create(resultStream, settings))
                    {
                        // The writer is disposed before rewinding so that all buffered output has
                        // been flushed into the stream.
                        xmlDocument.Save(writer);
                    }

                    // Rewound so the caller reads the new file from its start.
                    resultStream.Position = 0;

                    Log.Info("Rule action successfully added element to Xml file {FileName}.", objFile.GetNameForFileSystem());

                    return resultStream;
                }
                catch (Exception ex)
                {
                    // Logged as a warning, then rethrown with a bare throw so the original stack
                    // trace is kept.
                    Log.Warn(ex, "Rule action failed to add element to Xml file {FileName}.", objFile.GetNameForFileSystem());
                    op.Fail();
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps an XML fragment in a temporary root (<wrapper>) and copies namespace declared on original documents
        /// root element. That way we can parse even namespace bound XML fragments into an xml document and pick the correct
        /// target node to insert into. Without considering namespaces we would always just fail to select the proper node
        /// due to namespace mismatch.
        /// </summary>
        /// <param name="xmlBody"> Body of the xml document we want to include (F.E. <id root="123">12345</id>) </param>
        /// <param name="xmlDocument"> We need to copy namespace definitions from the original document to the temporary wrapper </param>
        private static XmlDocument CreateXmlFragmentWithNamespaces(string xmlBody, System.Xml.XmlDocument xmlDocument)
        {
            // Both checks run before any parsing; ExecuteModifications already skips empty bodies,
            // so the body check matters only for other callers.
            if (string.IsNullOrWhiteSpace(xmlBody))
                throw new ArgumentException("xmlBody cannot be null or empty.", nameof(xmlBody));

            if (xmlDocument == null)
                throw new ArgumentNullException(nameof(xmlDocument));

            var tempDoc = new XmlDocument { PreserveWhitespace = true };

            // Create root element
            var rootElement = tempDoc.CreateElement("wrapper");

            // Copy namespace declarations from original document
            if (xmlDocument.DocumentElement != null)
            {
                // Copies prefixed declarations (xmlns:p) and the default one (xmlns); e.g. a root
                // declaring xmlns:h="urn:h" lets a body <h:id>1</h:id> parse under the wrapper.
                foreach (XmlAttribute attr in xmlDocument.DocumentElement.Attributes)
                {
                    if (attr.Prefix == "xmlns" || attr.Name == "xmlns")
                    {
                        var newAttr = tempDoc.CreateAttribute(attr.Prefix, attr.LocalName, attr.NamespaceURI);
                        newAttr.Value = attr.Value;
                        rootElement.Attributes.Append(newAttr);
                    }
                }
            }

            // Set the inner XML
            rootElement.InnerXml = xmlBody;

            // Append to document
            tempDoc.AppendChild(rootElement);

            // A malformed body has already thrown System.Xml.XmlException from the InnerXml
            // assignment, which ExecuteModifications logs and rethrows.
            return tempDoc;
        }

        /// <inheritdoc cref="XmlBody.GetProcessedXml"/>
        public string GetBody(Vault vault, string? xmlBody, IEnumerable<XmlHttpBodyVariable>? XmlBodyVariables, ObjVerEx? obj = null) =>
            new XmlBody(xmlBody, XmlBodyVariables, false, vault, obj).Text;
    }
}
