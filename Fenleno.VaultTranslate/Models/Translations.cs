// Models of Fenleno.VaultTranslate that VaultTranslator and ExtTranslationsFile use.
// ExtTranslations is the XLIFF 1.2 document around ExtTranslationsFile;
// Translations/Translation are its simple (flat) form that TranslateVault returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Fenleno.VaultTranslate.Models
{
  /// <summary>
  /// XLIFF 1.2 root element (xliff) holding one file element.
  /// </summary>
  [Serializable()]
  [XmlRoot("xliff", Namespace = "urn:oasis:names:tc:xliff:document:1.2", IsNullable = false)]
  public class ExtTranslations
  {
    [XmlElement("file")]
    public ExtTranslationsFile File { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; } = "1.2";

    /// <summary>
    /// The languages of the file and each trans-unit as a Translation, in file order.
    /// </summary>
    public Translations ToSimpleTranslations() => new Translations
    {
      SourceLanguage = File?.SourceLanguage,
      TargetLanguage = File?.TargetLanguage,
      Items = (File?.Body ?? new ExtTranslation[0]).Where(t => t != null).Select(t => t.ToSimpleTranslation()).ToList()
    };
  }

  public class Translations
  {
    public string SourceLanguage { get; set; }
    public string TargetLanguage { get; set; }
    public List<Translation> Items { get; set; } = new List<Translation>();
  }

  public class Translation
  {
    public string Identifier { get; set; }
    public string Source { get; set; }
    public string Target { get; set; }
    public byte Translated { get; set; }
    public byte SourceVersion { get; set; }
  }
}
