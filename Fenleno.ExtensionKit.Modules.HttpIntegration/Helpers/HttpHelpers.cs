/*
 * Helpers that write HTTP response content into M-Files objects. They decide whether a response
 * file matches a file already on the object, add new or changed content to lists the caller owns,
 * build a JsonPath, XPath or pass-through transformation from configuration, and work out a
 * filename from a response. A caller uses the ref results of CheckIfFileExists to choose between
 * AddFile and UpdateFile, and UpdateFile only queues content whose bytes differ from the stored
 * file. Each transformation factory first expands placeholders in the configured path against the
 * object. Apart from a logger the class holds no state.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Transformations;
using File = Fenleno.ExtensionKit.Common.Config.Http.File;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Helpers
{
    public static class HttpHelpers
    {
        /// <summary>
        /// Results come back only through the ref parameters, and isNewFile is never set to true
        /// here, so the caller must set its starting value. With UpdateFile off and an empty title,
        /// the object's first file counts as the match. Otherwise a file matches only when both its
        /// title and its extension are exactly equal to the given ones. If the object has no files,
        /// nothing is changed.
        /// </summary>
        public static void CheckIfFileExists(ObjVerEx source, File file, ref bool isNewFile, string title, string extension, ref MFilesAPI.ObjectFile existingFile)
        {
            IEnumerable<MFilesAPI.ObjectFile> existingFiles = source.GetFilesFromObject("*");
            if (!existingFiles.Any())
                return;

            MFilesAPI.ObjectFile matchingExistingFile = null;
            if (!file.UpdateFile)
            {
                if (string.IsNullOrEmpty(title)) // ie no expression for filename/title, so you shouldnt be able to have more than 1 file
                {
                    // existingFiles is known to be non-empty here, so a null result can only come
                    // from a null first entry.
                    matchingExistingFile = existingFiles.FirstOrDefault();
                    if (matchingExistingFile == null)
                        return;
                    existingFile = matchingExistingFile;
                    isNewFile = false;
                    return;
                }
            }

            // Both comparisons are case-sensitive ordinal string equality, and the
            // null-conditional operators stop null entries from throwing.
            matchingExistingFile = existingFiles.FirstOrDefault(m => m?.Title == title && m?.Extension == extension);

            if (matchingExistingFile == null)
                return;

            // Only when updating is enabled does the caller get the matched file back to
            // overwrite.
            if (file.UpdateFile)
            {
                existingFile = matchingExistingFile;
                isNewFile = false;
                return;
            }

            // With updating off, a match marks the file as not new but leaves existingFile
            // unchanged, so the caller learns the file exists without getting a target to replace.
            isNewFile = false;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream and appends one entry without checking for duplicates.
        /// The stream is not disposed here, so it stays open for whoever processes the list. A null
        /// byte array makes the MemoryStream constructor throw.
        /// </summary>
        public static void AddFile(List<ObjectFileToAdd> filesToAdd, string title, string extension, byte[] fileFromResponse)
        {
            MemoryStream stream = new MemoryStream(fileFromResponse);
            // The constructor arguments are placeholders, and the three properties below overwrite
            // them.
            ObjectFileToAdd newFileToAdd = new ObjectFileToAdd(null, "", "");
            newFileToAdd.File = stream;
            newFileToAdd.Title = title;
            newFileToAdd.Extension = extension;
            filesToAdd.Add(newFileToAdd);
        }

        /// <summary>
        /// Queues an update only when the downloaded content of existingFile differs from the
        /// response bytes, which avoids writing an identical file again. For example, stored bytes
        /// [1,2,3] and response bytes [1,2,4] differ at index 2, so the update is queued. A null
        /// existingFile returns without adding anything.
        /// </summary>
        public static void UpdateFile(MFilesAPI.Vault vault, List<ObjectFileForUpdate> filesForUpdate, MFilesAPI.ObjectFile existingFile, byte[] fileFromResponse)
        {
            MemoryStream stream = new MemoryStream(fileFromResponse);
            if (existingFile == null)
                return;

            ObjectFileForUpdate file = new ObjectFileForUpdate(null, null);
            file.CurrentFile = existingFile;

            file.UpdatedFile = stream;

            byte[] existingFileContent = null;

            try
            {
                using (MFilesAPI.Extensions.FileDownloadStream fileDownloadStream = new MFilesAPI.Extensions.FileDownloadStream(existingFile, vault))
                {
                    existingFileContent = StreamHelpers.ToByteArray(fileDownloadStream);
                }
            }
            catch (Exception ex)
            {
                // Any download failure is rethrown as HttpException, with the original exception
                // kept as the inner exception.
                throw new HttpException("Error in downloading file content.", ex);
            }

            if (AreEqual(existingFileContent, fileFromResponse))
                return;

            filesForUpdate.Add(file);
        }

        /// <summary>
        /// Compares the lengths first and then each byte in order, returning at the first
        /// difference. Two empty arrays count as equal. A null array throws instead of returning
        /// false.
        /// </summary>
        private static bool AreEqual(byte[] existingFile, byte[] fileFromResponse)
        {
            if (existingFile.Length != fileFromResponse.Length)
                return false;

            for (int i = 0; i < existingFile.Length; i++)
            {
                if (existingFile[i] != fileFromResponse[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// If obj is null, the transformation receives a null path. Any value other than JsonPath
        /// or XPath falls back to pass-through.
        /// </summary>
        public static IHttpResponseTransformation GetHttpResponseTransformation(Transformation transformation, string path, ObjVerEx obj)
        {
            switch (transformation)
            {
                case Transformation.JsonPath:
                    return new JsonPathTransformation(obj?.ExpandPlaceholderText(path));
                case Transformation.XPath:
                    return new XPathTransformation(obj?.ExpandPlaceholderText(path));
                default:
                    return new PassThroughTransformation();
            }
        }

        /// <summary>
        /// A null property or an unset ResponseTransformation yields pass-through. Otherwise the
        /// JsonPath or XPath field is read, depending on the chosen type.
        /// </summary>
        public static IHttpResponseTransformation GetHttpResponseTransformation(this TargetProperty property, ObjVerEx obj)
        {
            var propertyResponseTransformation = property?.ResponseTransformation;
            if (propertyResponseTransformation.HasValue)
            {
                switch (propertyResponseTransformation.GetValueOrDefault())
                {
                    case Transformation.JsonPath:
                        return new JsonPathTransformation(obj?.ExpandPlaceholderText(property.JsonPath));
                    case Transformation.XPath:
                        return new XPathTransformation(obj?.ExpandPlaceholderText(property.XPath)); 
                }
            }

            return new PassThroughTransformation();
        }

        /// <summary>
        /// Picks the extractor for the file content from FileResponseType. Multipart is handed to
        /// the multipart variant, and an unset or unlisted type returns the raw response unchanged.
        /// </summary>
        public static IHttpResponseTransformation GetHttpFileResponseTransformation(File file, ObjVerEx obj)
        {
            var fileResponseType = file?.FileResponseType;
            if (fileResponseType.HasValue)
            {
                switch (fileResponseType.GetValueOrDefault())
                {
                    case FileResponseType.Json:
                        return new JsonPathTransformation(obj?.ExpandPlaceholderText(file.FileJsonPath));
                    case FileResponseType.Xml:
                        return new XPathTransformation(obj?.ExpandPlaceholderText(file.FileXPath));
                    case FileResponseType.Multipart:
                        return GetHttpMultiPartFileResponseTransformation(file, obj);
                }
            }

            return new PassThroughTransformation();
        }

        /// <summary>
        /// Json is the only multipart type recognised, and it reuses FileJsonPath. Every other
        /// multipart type falls back to pass-through.
        /// </summary>
        public static IHttpResponseTransformation GetHttpMultiPartFileResponseTransformation(File file, ObjVerEx obj)
        {
            var multipartResponseType = file?.MultipartResponseType;
            if (multipartResponseType.HasValue)
            {
                switch (multipartResponseType.GetValueOrDefault())
                {
                    case MultipartResponseType.Json:
                        return new JsonPathTransformation(obj?.ExpandPlaceholderText(file.FileJsonPath));
                }
            }

            return new PassThroughTransformation();
        }

        /// <summary>
        /// Mirrors GetHttpFileResponseTransformation, but reads the filename paths instead of the
        /// content paths.
        /// </summary>
        public static IHttpResponseTransformation GetHttpFileNameResponseTransformation(File file, ObjVerEx obj)
        {
            var fileResponseType = file?.FileResponseType;
            if (fileResponseType.HasValue)
            {
                switch (fileResponseType.GetValueOrDefault())
                {
                    case FileResponseType.Json:
                        return new JsonPathTransformation(obj?.ExpandPlaceholderText(file.FilenameJsonPath));
                    case FileResponseType.Xml:
                        return new XPathTransformation(obj?.ExpandPlaceholderText(file.FilenameXPath));
                    case FileResponseType.Multipart:
                        return GetHttpMultiPartFileNameResponseTransformation(file, obj);
                }
            }

            return new PassThroughTransformation();
        }

        public static IHttpResponseTransformation GetHttpMultiPartFileNameResponseTransformation(File file, ObjVerEx obj)
        {
            var multipartResponseType = file?.MultipartResponseType;
            if (multipartResponseType.HasValue)
            {
                switch (multipartResponseType.GetValueOrDefault())
                {
                    case MultipartResponseType.Json:
                        return new JsonPathTransformation(obj?.ExpandPlaceholderText(file.FilenameJsonPath));
                }
            }

            return new PassThroughTransformation();
        }

        /// <summary>
        /// Returns an empty string whenever the needed configuration is missing, and logs it at
        /// trace level. For JsonPath and XPath, the transformation comes from
        /// GetHttpFileNameResponseTransformation, so which path gets applied depends on
        /// FileResponseType, not on JsonFilenameType. Only the first value the transformation
        /// produces is returned, or null if it produces none.
        /// </summary>
        public static string GetFilenameFromResponse(File file, ObjVerEx source, string stringHttpResult)
        {
            if (file?.JsonFilenameType == null)
            {
                _logger.Trace("Json filename type not set for file from json http response on object {Obj}", source);
                return "";
            }

            var fileResponseType = file?.JsonFilenameType;
            if (fileResponseType.HasValue)
            {
                switch (fileResponseType.GetValueOrDefault())
                {
                    case FilenameType.JsonPath:
                        if (file == null || file.FilenameJsonPath == null)
                        {
                            _logger.Trace("Filename JsonPath expression not set for file from json http response on object {Obj}", source);
                            return "";
                        }
                        var jsonTransformation = GetHttpFileNameResponseTransformation(file, source);
                        if (jsonTransformation == null) return null;
                        return jsonTransformation.Transform(stringHttpResult).FirstOrDefault();
                    case FilenameType.XPath:
                        if (file == null || file.FilenameXPath == null)
                        {
                            _logger.Trace("Filename JsonPath expression not set for file from xml http response on object {Obj}", source);
                            return "";
                        }
                        var xmlTransformation = GetHttpFileNameResponseTransformation(file, source);
                        if (xmlTransformation == null) return null;
                        return xmlTransformation.Transform(stringHttpResult).FirstOrDefault();
                    // Dynamic and Static are handled the same way: Filename is expanded against
                    // the source object.
                    case FilenameType.Dynamic:
                        if (file == null || file.Filename == null)
                        {
                            _logger.Trace("Dynamic filename expression not set for file from json http response on object {Obj}", source);
                            return "";
                        }
                        return source.ExpandPlaceholderText(file?.Filename);
                    case FilenameType.Static:
                        if (file == null || file.Filename == null)
                        {
                            _logger.Trace("Static filename expression not set for file from json http response on object {Obj}", source);
                            return "";
                        }
                        return source.ExpandPlaceholderText(file?.Filename);
                }
            }

            // Reached only for a JsonFilenameType value not listed in the switch.
            return source.ExpandPlaceholderText(file?.Filename);
        }

        /// <summary>
        /// The range check includes both ends: 200 and 299 succeed, 204 returns true, and 199 or
        /// 301 return false.
        /// </summary>
        public static bool IsSuccessStatusCode(this HttpStatusCode statusCode)
        {
            if ((int)statusCode >= 200 && (int)statusCode <= 299)
                return true;
            return false;
        }

        /// <summary>
        /// Used only for the trace messages in GetFilenameFromResponse.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
