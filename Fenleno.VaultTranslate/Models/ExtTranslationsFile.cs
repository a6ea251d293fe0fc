/*
 * XML-serialization models for an XLIFF 1.2 file element: the file's attributes, and its body as
 * an array of trans-unit entries, each carrying source and target text, an id, and two byte-valued
 * fields from a separate namespace. Each entry can be flattened into a Translation through
 * ToSimpleTranslation.
 */
using System;
using System.Xml.Serialization;

namespace Fenleno.VaultTranslate.Models
{
  [Serializable()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "urn:oasis:names:tc:xliff:document:1.2", TypeName = "xliffFile")]
  public class ExtTranslationsFile
  {

    /// <summary>
    /// Maps to a body element wrapping one trans-unit element per entry; IsNullable false means
    /// null array items are left out rather than written as nil elements.
    /// </summary>
    [XmlArrayAttribute("body")]
    [XmlArrayItemAttribute("trans-unit", IsNullable = false)]
    public ExtTranslation[] Body { get; set; }

    [XmlAttributeAttribute("original")]
    public string Original { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("source-language")]
    public string SourceLanguage { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("target-language")]
    public string TargetLanguage { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("datatype")]
    public string DataType { get; set; }
  }

  [Serializable()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "urn:oasis:names:tc:xliff:document:1.2", TypeName = "xliffFileTransunit")]
  public class ExtTranslation
  {

    [System.Xml.Serialization.XmlElementAttribute("source")]
    public string Source { get; set; }

    [XmlElementAttribute("target")]
    public string Target { get; set; }

    /// <summary>
    /// Held as a byte, so this element's text must be an integer from 0 to 255.
    /// </summary>
    [XmlElement("translated", Namespace = "http://www.m-files.com/xmlns/mfiles-translations-v1")]
    public byte Translated { get; set; }

    [XmlElement("source-version", Namespace = "http://www.m-files.com/xmlns/mfiles-translations-v1")]
    public byte SourceVersion { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute("id")]
    public string Id { get; set; }

    public Translation ToSimpleTranslation() => new Translation
    {
      Identifier = Id,
      Source = Source,
      Target = Target,
      Translated = Translated,
      SourceVersion = SourceVersion
    };
  }
}
