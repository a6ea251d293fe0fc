/*
 * Reads the content of one M-Files object file into a byte array for use as a binary HTTP body.
 * The constructor lets the selector choose the file, then reads that file's native content fully
 * into memory.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpBodies
{
    public class BinaryBody
    {
        public byte[] Binary { get; }

        public BinaryBody(ObjectFileSelector file, Vault vault, ObjVerEx obj = null)
        {
            // The optional object version is passed to the selector unchanged, even when it is
            // null.
            ObjectFile fileToUse = file.GetFileFromObject(obj);

            Binary = ConstructBinaryBody(fileToUse, vault);
        }

        /// <summary>
        /// A null file is checked first, so a call with both arguments null throws HttpException
        /// rather than ArgumentNullException.
        /// </summary>
        public static byte[] ConstructBinaryBody(ObjectFile file, Vault vault)
        {
            if (file == null)
            {
                throw new HttpException("No file found to be added as binary body content.");
            }

            if (vault == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            // The file is read in its native format, not converted.
            using (var stream = vault.ObjectFileOperations.OpenFileForReading(file, vault, MFFileFormat.MFFileFormatNative))
            {
                using (var ms = new MemoryStream())
                {
                    // The whole file is buffered in memory before the array is returned.
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
