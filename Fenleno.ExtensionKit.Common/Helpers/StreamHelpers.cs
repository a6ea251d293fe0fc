/*
 * Moves text between strings, streams and byte arrays in memory. MergeTextStreams reads both
 * inputs to text with ToString and writes the joined text back through ToStream.
 */
namespace Fenleno.ExtensionKit.Common.Helpers
{
  using System.IO;
  using System.Text;

  public static class StreamHelpers
  {
    /// <summary>
    /// When one input is null, the other is returned as the same instance, not a copy. Otherwise
    /// both are read from their current positions to the end.
    /// </summary>
    public static Stream MergeTextStreams(this Stream stream1, Stream stream2)
    {
      if (stream1 == null)
      {
        return stream2;
      }

      if (stream2 == null)
      {
        return stream1;
      }

      StringBuilder stringBuilder = new StringBuilder();

      // Called through the class name because s.ToString() on a Stream would bind to
      // object.ToString.
      stringBuilder.Append(StreamHelpers.ToString(stream1) ?? string.Empty);
      stringBuilder.Append(StreamHelpers.ToString(stream2) ?? string.Empty);

      return stringBuilder.ToString().ToStream();
    }

    public static byte[] ToByteArray(this Stream s)
    {
      using (var ms = new MemoryStream())
      {
        if (s != null)
        {
          s.CopyTo(ms);
        }

        return ms.ToArray();
      }
    }

    public static Stream ToStream(this string s)
    {
      var stream = new MemoryStream();
      var writer = new StreamWriter(stream);
      writer.Write(s);
      writer.Flush();

      // Rewound so the caller reads from the start.
      stream.Position = 0;
      return stream;
    }

    public static string ToString(this Stream s)
    {
      if (s == null)
      {
        return null;
      }

      return new StreamReader(s).ReadToEnd();
    }
  }
}
