/*
 * Copies a stream's full contents into a new byte array; a null stream gives null.
 */
using System.IO;

namespace Fenleno.DocumentAi.Helpers
{
    public static class StreamHelpers
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream == null) return null;

            // Rewinding lets an already-read seekable stream still yield every byte, while a
            // non-seekable one yields only what is left.
            if (stream.CanSeek) stream.Position = 0;

            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);

                return ms.ToArray();
            }
        }
    }
}
