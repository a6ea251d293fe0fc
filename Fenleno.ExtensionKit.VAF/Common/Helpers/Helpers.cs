using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System;
using System.Xml;
using System.Xml.XPath;

namespace Fenleno.ExtensionKit.VAF.Common.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// Removes the suffix from the end of the string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="suffixToRemove">The suffix to remove.</param>
        /// <param name="comparisonType"></param>
        /// <returns>The input without the suffix.</returns>
        public static string TrimEnd(this string input, string suffixToRemove, StringComparison comparisonType = StringComparison.CurrentCulture)
        {
            if (suffixToRemove != null && input != null && input.EndsWith(suffixToRemove, comparisonType))
            {
                // Only one occurrence is removed; "abab" trimmed of "ab" gives "ab". With a
                // culture comparison the matched length can differ from the suffix length for some
                // characters.
                return input.Substring(0, input.Length - suffixToRemove.Length);
            }

            return input;
        }

        /// <summary>
        /// Removes the prefix from the start of the string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="prefixToRemove">The prefix to remove.</param>
        /// <param name="comparisonType"></param>
        /// <returns>The input without the prefix.</returns>
        public static string TrimStart(this string input, string prefixToRemove, StringComparison comparisonType = StringComparison.CurrentCulture)
        {
            if (prefixToRemove != null && input != null && input.StartsWith(prefixToRemove, comparisonType))
            {
                return input.Substring(prefixToRemove.Length);
            }

            return input;
        }
    }

    public static class XmlHelpers
    {
        /// <summary>
        ///  Application.config.xml files are XHTML. XML Namespace Manager functionality is required to parse these XML files.
        ///  This is a utility method that handles the processing which is required to enumerate the namespaces of the XmlDocument.
        /// </summary>       
        public static XmlNamespaceManager CreateNamespaceManagerForDocument(this XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);

            XPathNavigator nav = doc.CreateNavigator();
            // Walks every element in document order so declarations on nested elements are
            // collected as well as those on the root.
            while (nav.MoveToFollowing(XPathNodeType.Element))
            {
                IDictionary<string, string> localNamespaces = nav.GetNamespacesInScope(XmlNamespaceScope.Local) ?? new Dictionary<string, string>();

                foreach (var localNamespace in localNamespaces)
                {
                    // The default namespace has an empty prefix and is skipped, so XPath against
                    // default-namespaced elements needs its own prefix registered by the caller.
                    if (!string.IsNullOrWhiteSpace(localNamespace.Key) && !string.IsNullOrWhiteSpace(localNamespace.Value))
                    {
                        // When the same prefix is declared on several elements, each later
                        // declaration is pushed into the same scope, and lookups use the last one
                        // met in document order.
                        namespaceManager.AddNamespace(localNamespace.Key, localNamespace.Value);
                    }
                }
            }
            return namespaceManager;
        }
    }

    public static class StreamHelpers
    {
        /// <summary>
        /// Concatenates two streams of type text.
        /// </summary>
        /// <param name="stream1">Text stream 1</param>
        /// <param name="stream2">Text stream 2</param>
        public static Stream MergeTextStreams(this Stream stream1, Stream stream2)
        {
            // If stream1 is null
            // return stream2
            if (stream1 == null)
                return stream2;

            // If stream2 is null
            // return stream1
            if (stream2 == null)
                return stream1;

            StringBuilder sb = new StringBuilder();
            
            // Add stream contents.
            sb.Append(ToString(stream1) ?? string.Empty);

            // Add stream contents.
            sb.Append(ToString(stream2) ?? string.Empty);

            // Both inputs are read to their end and left open; the result is a new stream
            // positioned at 0.
            return sb.ToString().ToStream();
        }

        /// <summary>
        /// Converts stream data to byte array
        /// </summary>
        /// <param name="s">Stream of type text, image or XML</param>
        /// <returns>byte array of the stream data</returns>
        public static byte[] ToByteArray(this Stream s)
        {
            // A null stream gives an empty array. Copying starts at the current position.
            using (var ms = new MemoryStream())
            {
                // Stream to binary.
                s?.CopyTo(ms);

                // Binary to byte array.
                return ms.ToArray();
            }
        }

        public static Stream ToStream (this string s)
        {
            // Create a stream object.
            var stream = new MemoryStream();

            // The string goes in.
            var writer = new StreamWriter(stream);
            // StreamWriter without an explicit encoding writes UTF-8 with no byte order mark. The
            // writer is left undisposed because disposing it would close the returned stream.
            writer.Write(s);
            // Flush is required, or buffered characters never reach the MemoryStream and the
            // result may be empty.
            writer.Flush();

            // Position the pointer at the start of the stream.
            stream.Position = 0;

            return stream;
        }

        public static string ToString (this Stream s)
        {
            if (s == null)
                return null;

            // Reads from the stream's current position to its end, so a partly read stream yields
            // only the remainder. The reader is not disposed, which leaves the caller's stream
            // open.
            return new StreamReader(s).ReadToEnd();
        }
    }
}
