/*
 * Extension methods that turn a string into a readable stream and convert objects to and from XML
 * text with XmlSerializer; Deserialize feeds the trimmed string through ToStream, and Serialize
 * writes through a StringWriter that reports UTF-8 so the XML declaration names that encoding.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Fenleno.VaultTranslate
{
  public class Utf8StringWriter : StringWriter
  {
    public override Encoding Encoding => Encoding.UTF8;
  }

  public static class Helpers
  {
    public static Stream ToStream(this string @this)
    {
      var stream = new MemoryStream();
      var writer = new StreamWriter(stream);
      writer.Write(@this);
      writer.Flush();
      // Rewinds so readers start at the first byte rather than at the end left by the write.
      stream.Position = 0;
      return stream;
    }

    public static T Deserialize<T>(this string @this) where T : class
    {
      var xmlReader = XmlReader.Create(
          ToStream(@this.Trim()),
          new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document });

      var serializer = new XmlSerializer(typeof(T));
      return serializer.Deserialize(xmlReader) as T;
    }

    public static string Serialize<T>(this T @this) where T : class
    {
      var serializer = new XmlSerializer(typeof(T));

      using (var sw = new Utf8StringWriter())
      {
        serializer.Serialize(sw, @this);
        return sw.ToString();
      }
    }
  }
}
