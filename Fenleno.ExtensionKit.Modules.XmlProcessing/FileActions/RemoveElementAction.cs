/*
 * Deletes the nodes matched by each configured XPath from an object's XML file and returns the
 * rewritten file as a new stream. ExecuteModifications loads the whole input into an XmlDocument,
 * runs every remove-element config in order against it, then writes the result as indented UTF-8
 * without a byte order mark. Because all configs share one document, a later XPath no longer sees
 * nodes that an earlier config removed.
 */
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
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.RemoveElement;
using Fenleno.VAF.Logging;
using System.Xml;
using NLog;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions
{
    public class RemoveElementAction : FileAction
    {
        /// <summary>
        /// May be null, in which case nothing is removed but the file is still parsed and
        /// rewritten.
        /// </summary>
        IEnumerable<RemoveElementActionConfig>? RemoveElementActionConfigs { get; }

        public RemoveElementAction(IEnumerable<RemoveElementActionConfig> removeElementActionConfig, IEnumerable<string> sourceFilenameWildcards, Configuration config) : base(sourceFilenameWildcards, config)
        {
            RemoveElementActionConfigs = removeElementActionConfig;
        }

        /// <summary>
        /// Disposes objFileStream after loading and hands the rewound result stream to the caller;
        /// returns null when the file or its stream is null.
        /// </summary>
        protected override Stream? ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer? sourceObj = null, ObjectFile? sourceFile = null)
        {
            ObjVerEx vaultObject = new(vault, obj);

            List<RemoveElementActionConfig> removeActionConfigs = RemoveElementActionConfigs?.ToList() ?? new List<RemoveElementActionConfig>();

            if (objFile is null || objFileStream is null)
            {
                return null;
            }

            using (Operation op = new Operation(Log, $"Executing RemoveElementAction for file {objFile.GetNameForFileSystem()}", NLog.LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                try
                {
                    XmlDocument xmlDocument = new();

                    using (Stream stream = objFileStream)
                    {
                        xmlDocument.Load(stream);
                    }

                    XmlNamespaceManager namespaceManager = XmlHelpers.CreateNamespaceManagerForDocument(xmlDocument);

                    foreach (RemoveElementActionConfig removeActionConfig in removeActionConfigs)
                    {
                        // A config whose expression resolves to empty or whitespace for this
                        // object is skipped.
                        string? xPathExpression = removeActionConfig.GetXPathExpression(vaultObject);

                        if (string.IsNullOrWhiteSpace(xPathExpression))
                        {
                            continue;
                        }

                        XmlNodeList? selectedNodes = xmlDocument.SelectNodes(xPathExpression, namespaceManager);

                        // No match is not an error: the config is skipped and the file is still
                        // rewritten.
                        if (selectedNodes is null || selectedNodes.Count == 0)
                        {
                            continue;
                        }

                        foreach (XmlNode? node in selectedNodes)
                        {
                            // Nodes without a parent stay in place; this covers attribute nodes,
                            // whose ParentNode is null, and the document node itself.
                            if (node?.ParentNode is not null)
                                node.ParentNode.RemoveChild(node);
                        }
                    }

                    var resultStream = new MemoryStream();
                    var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
                    using (var writer = XmlWriter.Create(resultStream, settings))
                    {
                        xmlDocument.Save(writer);
                    }

                    resultStream.Position = 0;

                    Log.Info("Rule action successfully removed elements from xml file {FileName}.", objFile.GetNameForFileSystem());

                    return resultStream;
                }
                catch (Exception ex)
                {
                    // A failure is logged as a warning, the operation is marked failed, and the
                    // original exception is rethrown to the caller.
                    Log.Warn(ex, "Rule action failed to remove elements from xml file {FileName}.", objFile.GetNameForFileSystem());
                    op.Fail();
                    throw;
                }
            }
        }
    }
}
