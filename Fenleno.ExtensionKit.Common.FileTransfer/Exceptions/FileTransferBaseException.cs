using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions
{
    /// <summary>
    /// Base of the disk and SFTP file transfer exceptions; keeps the path of the file the operation failed on.
    /// </summary>
    [Serializable]
    public class FileTransferBaseException : Exception
    {
        public string FilePath { get; }

        public FileTransferBaseException(string message, string filePath, Exception innerException)
            : base(message, innerException)
        {
            FilePath = filePath;
        }

        protected FileTransferBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            FilePath = info.GetString(nameof(FilePath));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(FilePath), FilePath);
        }
    }
}
