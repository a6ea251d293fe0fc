/*
 * Builds an XmlNamespaceManager holding every prefixed namespace declared anywhere in a document,
 * so XPath queries can use the document's own prefixes. A null document or name table throws.
 */
namespace Fenleno.ExtensionKit.Common.Helpers
{
  using System;
  using System.Collections.Generic;
  using System.Xml;

  public static class XmlHelpers
  {
    public static XmlNamespaceManager CreateNamespaceManagerForDocument(this
      XmlDocument doc)
    {
      if (doc?.NameTable == null)
      {
        throw new ArgumentNullException(nameof(doc));
      }

      var namespaceManager = new XmlNamespaceManager(doc.NameTable);

      System.Xml.XPath.IXPathNavigable nav = doc;
      var navigator = nav.CreateNavigator();

      // Visits every element in document order and reads only the declarations made on that
      // element. The default namespace is skipped because its prefix is empty.
      while (navigator != null && navigator.MoveToFollowing(System.Xml.XPath.XPathNodeType.Element))
      {
        var result = navigator.GetNamespacesInScope(System.Xml.XmlNamespaceScope.Local);
        var resultMap = result ?? new Dictionary<string, string>();

        foreach (var pair in resultMap)
        {
          if (!string.IsNullOrWhiteSpace(pair.Key) && !string.IsNullOrWhiteSpace(pair.Value))
          {
            namespaceManager.AddNamespace(pair.Key, pair.Value);
          }
        }
      }

      return namespaceManager;
    }
  }
}
