/*
 * Picks an object's XML source file and turns values selected from transformed XML into file
 * contents that are queued for adding to or updating on an M-Files object. GetFileFromXml selects
 * values with the file's XPath, reads filenames and MIME types, then GetFile handles each value in
 * order. For each value, GetFile takes a name and extension by position, converts the value to
 * bytes, and checks the object's existing files. Nothing is written to the vault here; results
 * only go into the caller's filesForUpdate and filesToAdd lists.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.VaultModifications;
using GenericFile = Fenleno.ExtensionKit.Common.Config.Xml.File;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Helpers
{

  public static class Files
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Filters the object's files by the rule's filename wildcards, then returns the first one with
    /// an "xml" extension, ignoring case; First throws InvalidOperationException when none matches.
    /// </summary>
    public static ObjectFile GetSourceFile(Vault vault, ObjVerEx sourceObj, FileBasedRule rule)
    {
      var objectFiles = new List<ObjectFile>();

      var files =
        sourceObj.Vault
          ?.ObjectFileOperations
          ?.GetFiles(sourceObj.ObjVer)
          ?.Cast<ObjectFile>()
          .Where(f => sourceObj.FilenameMatchesWildcard(f, rule.FilenameWildcards));

      objectFiles = files?.ToList() ?? new List<ObjectFile>();

      return objectFiles.First(f => f.Extension.Equals("xml", StringComparison.OrdinalIgnoreCase));
    }

    public static void GetFileFromXml(
      ObjVerEx source,
      byte[] transformedBytes,
      GenericFile file,
      List<ObjectFileForUpdate> filesForUpdate,
      List<ObjectFileToAdd> filesToAdd
    )
    {
      var xmlString = XmlProperties.DecodeXml(transformedBytes);

      // Placeholders in the XPath are expanded against the object only when one is given;
      // otherwise the XPath text is used unexpanded.
      var filePath =
        source != null
          ? file.FileXPath.ExpandTextSafe(source)
          : file.FileXPath.ToRawText();
      var xpathTransform = new Common.HttpTransformations.XPathTransformation(filePath);
      var transformed = xpathTransform.Transform(xmlString);

      if (transformed == null) { return; }

      var filenames = XmlProcessingHelpers.GetFilenameFromXml(file, source, xmlString)?.ToList();
      var mimeTypes = XmlProcessingHelpers.GetMimeTypeFromXml(file, source, xmlString)?.ToList();

      // Without filenames, processing continues only when UpdateFile is set: the empty titles then
      // make CheckIfFileExists pick the object's first existing file.
      if (filenames == null || !filenames.Any())
      {
        if (!file.UpdateFile) { Log.Debug("Filename not set for file from Xml file."); return; }
      }

      GetFile(source, file, filesForUpdate, filesToAdd, transformed, filenames, mimeTypes);
    }

    private static void GetFile(ObjVerEx source, GenericFile file, List<ObjectFileForUpdate> filesForUpdate,
      List<ObjectFileToAdd> filesToAdd, IEnumerable<string> transformed, IEnumerable<string> filenames,
      IEnumerable<string> mimeTypes)
    {
      // filenames and mimeTypes are matched to values by position, so the i-th value uses the i-th
      // filename and the i-th MIME type.
      var filenameList = filenames?.ToList() ?? new List<string>();
      var mimeTypeList = mimeTypes?.ToList() ?? new List<string>();
      var index = 0;

      foreach (var b64 in transformed)
      {
        GetTitleAndExtension(file, filenameList, filenameList, index, out var title, out var extension);

        // A MIME type only fills in the extension when the filename gave none, for example "data"
        // or an index past the end of the filename list.
        if (string.IsNullOrEmpty(extension) && mimeTypeList.Any())
        { extension = FileHelpers.GetExtensionFromMimeType(mimeTypeList, index); }

        // Checked inside the loop, so a missing representation stops processing at the first
        // value, before anything is queued.
        if (file?.FileRepresentation == null)
        {
          Log.Trace("File representation not set for file from Xml file on object {Obj}", source);
          return;
        }

        // Base64 values are decoded; any other representation stores the text as UTF-8 bytes.
        var fileByteArray = file.FileRepresentation == FileRepresentation.Base64
          ? Convert.FromBase64String(b64)
          : System.Text.Encoding.UTF8.GetBytes(b64);

        var isNewFile = !CheckIfFileExists(source, file, title, extension, out var existingFile);
        AddOrUpdateFile(source, filesForUpdate, filesToAdd, isNewFile, title, extension, existingFile, fileByteArray,
          index);
        index++;
      }
    }

    private static void GetTitleAndExtension(GenericFile file, IEnumerable<string> filenames, List<string> filenameList,
      int index, out string title, out string extension)
    {
      title = "";
      extension = "";

      // A single filename shared by several values gets a positional suffix from the second value
      // onward: "report.pdf" yields "report", "pdf" at index 0, then "report(1)", "pdf" at index
      // 1.
      if (filenames.Count() == 1 && index > 0)
      {
        if (file.FilenameType == Common.Config.Http.XmlFilenameType.XPath ||
            file.FilenameType == Common.Config.Http.XmlFilenameType.Static)
        {
          var filename = filenameList[0];
          if (string.IsNullOrEmpty(filename))
          {
            title = "";
            extension = "";
            return;
          }

          var index1 = filename.LastIndexOf('.');
          // Splitting at the last dot means "a.b.txt" gives title "a.b" and extension "txt"; a
          // name like ".xml" whose only dot is at position 0 is kept whole as the title with no
          // extension.
          if (index1 > 0)
          {
            var name = filename.Substring(0, index1);
            title = name + $"({index})";
            extension = filename.Substring(index1 + 1);
          }
          else
          {
            title = filename + $"({index})";
            extension = "";
          }

          return;
        }
      }

      // An index past the end of the filename list yields an empty title and extension.
      if (index >= filenameList.Count || index < 0)
      {
        title = "";
        extension = "";
        return;
      }

      var data = filenameList[index];
      if (string.IsNullOrEmpty(data))
      {
        title = "";
        extension = "";
        return;
      }

      var index2 = data.LastIndexOf('.');
      if (index2 > 0)
      {
        title = data.Substring(0, index2);
        extension = data.Substring(index2 + 1);
      }
      else
      {
        title = data;
        extension = "";
      }
    }

    private static void AddOrUpdateFile(ObjVerEx source, List<ObjectFileForUpdate> filesForUpdate,
      List<ObjectFileToAdd> filesToAdd, bool isNewFile, string title, string extension, ObjectFile existingFile,
      byte[] fileByteArray, int index)
    {
      if (isNewFile)
      {
        // New files go to filesToAdd with their position index; existing ones are queued through
        // FileHelpers.UpdateFile.
        filesToAdd.AddFile(title, extension, fileByteArray, index);
      }
      else
      {
        FileHelpers.UpdateFile(source.Vault, filesForUpdate, existingFile, fileByteArray);
      }
    }
    
    public static bool CheckIfFileExists(ObjVerEx source, GenericFile file, string title, string extension, out ObjectFile existingFile)
    {
      existingFile = null;
      // The "*" wildcard lists every file on the object, not just those matching the rule.
      var foundFiles = source.GetFilesFromObject("*")?.ToList() ?? new List<ObjectFile>();

      if (!foundFiles.Any()) { return false; }

      ObjectFile matchingFile = null;
      var updateExistingFile = false;

      // With UpdateFile and no title, the object's first file is always the target, whatever its
      // name.
      if (file.UpdateFile && string.IsNullOrEmpty(title))
      {
        matchingFile = foundFiles.FirstOrDefault();

        if (matchingFile != null)
        {
          existingFile = matchingFile;
          updateExistingFile = true;
        }
      }
      else
      {
        // Title and extension must both match exactly, with case-sensitive comparison.
        matchingFile = foundFiles.Find(m => m?.Title == title && m?.Extension == extension);

        if (matchingFile != null && file.UpdateFile)
        {
          existingFile = matchingFile;
          updateExistingFile = true;
        }
        else if (matchingFile != null && !file.UpdateFile)
        {
          updateExistingFile = true;
        }
      }

      return updateExistingFile;
    }
  }
}
