/*
 * Holds one email attachment as a file name, an extension and its raw bytes.
 */
using Fenleno.ExtensionKit.Common.Enums;

namespace Fenleno.ExtensionKit.Common.Config.Email
{
    public class ProcessedEmailAttachment
    {
        public string FileName { get; set; }
        public string Extension { get; set; }
        public byte[] Content { get; set; }
    }
}
