/*
 * Reads a vault object file into a byte array for use as an HTTP request body. The constructor
 * picks the file with an ObjectFileSelector for the given object, and the static
 * ConstructBinaryBody can also be called directly with a file already chosen.
 */
using System;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;

namespace Fenleno.ExtensionKit.Common.HttpBodies
{
    public class BinaryBody
    {
        public byte[] Binary { get; }

        public BinaryBody(ObjectFileSelector file, Vault vault, ObjVerEx obj = null)
        {
            var objectFile = file.GetFileFromObject(obj);
            Binary = ConstructBinaryBody(objectFile, vault);
        }
      
        public static byte[] ConstructBinaryBody(ObjectFile file, Vault vault)
        {
            if (file == null)
            {
                throw new Exception("No file found to be added as binary body content.");
            }
            if (vault == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            // The file is opened in its native format and copied whole into memory. Both streams
            // are disposed when the method returns.
            using var stream = vault.ObjectFileOperations.OpenFileForReading(file, vault, MFFileFormat.MFFileFormatNative);
            using var memoryStream = new System.IO.MemoryStream();
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }
}
