// The bytes of a text in a given encoding, called by Fenleno.ExtensionKit.Modules.XmlProcessing (XmlProcessingHelpers) on each
// XML fragment it re-reads.
namespace Fenleno.ExtensionKit.Common.Helpers
{
  public static partial class StringHelpers
  {
    /// <summary>
    /// The text's bytes in the encoding (UTF-8 when none is given), without a byte order mark; null stays null.
    /// </summary>
    public static byte[] ToBytes(this string text, System.Text.Encoding encoding = null)
      => text == null ? null : (encoding ?? System.Text.Encoding.UTF8).GetBytes(text);
  }
}
