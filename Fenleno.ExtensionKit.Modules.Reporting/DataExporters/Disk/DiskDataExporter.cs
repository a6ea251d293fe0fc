/*
 * Writes a report stream to a file in a configured folder, optionally inside an authenticated
 * network share session. ExportFromStream expands placeholders in the file name and folder against
 * the source object when one is set, falling back to a GUID file name. Save checks the values and
 * opens the share session if needed, CombineInFolder keeps the file inside the folder, and the
 * private Save copies the stream to disk; the written path is returned.
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using NLog;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.NetworkFileTransfer;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Disk;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Disk
{
  public class DiskDataExporter : DataExporter
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    public DiskExportDestination Settings { get; set; }
    public DiskDataExporter(DiskExportDestination settings, ObjVerEx source) : base(source)
    {
      Settings = settings;
    }
    public DiskDataExporter(DiskExportDestination settings, MFilesAPI.Vault vault) : base(vault)
    {
      Settings = settings;
    }
    protected override string ExportFromStream(Stream data, string extension)
    {
      // A null stream exports nothing and returns null before settings are checked.
      if (data == null) return null;

      //If no export information is configured, we use default values, so we at least get an export
      if (Settings == null) Settings = new DiskExportDestination();
      // Checked before expansion; a folder that expands to blank is rejected later in Save.
      if (string.IsNullOrWhiteSpace(Settings.Folder)) throw new ArgumentException("Folder not set.");
      
      //Expand placeholders for dynamic values
      string filename = Settings.Filename;
      if (Source != null) filename = Source.ExpandPlaceholderText(filename ?? string.Empty);
      // A blank name becomes, for extension "docx", a GUID plus ".docx"; a configured name is used
      // as given, with no extension added.
      filename = string.IsNullOrWhiteSpace(filename) ? $"{Guid.NewGuid()}.{extension}" : filename;
      string folder = Settings.Folder;
      if (Source != null) folder = Source.ExpandPlaceholderText(folder ?? string.Empty);
      folder = folder ?? ".\\";

      return Save(data, filename, folder, Settings.FileMode, Settings.UseAuthentication, Settings.Authentication);
    }
    static string Save(Stream data, string filename, string directory, FileMode fileMode, bool useAuthentication, Config.Destination.Disk.FileShareAuthentication authentication)
    {
      if (string.IsNullOrWhiteSpace(directory))
        throw new ArgumentNullException("directory", "Folder not set.");
      if (string.IsNullOrWhiteSpace(filename))
        throw new ArgumentNullException("filename", "File not set.");
      string filepath;
      if (useAuthentication)
      {
        // Path checking and writing happen while the share access is held; it is released when the
        // using block ends.
        using (NetworkShareAccesser.Access(directory, authentication.Domain, authentication.Username, authentication.Password))
        {
          filepath = CombineInFolder(directory, filename);
          Save(data, filepath, fileMode);
        }
      }
      else
      {
        filepath = CombineInFolder(directory, filename);
        Save(data, filepath, fileMode);
      }
      log.Trace("Created file {File}.", filename);
      return filepath;
    }
    private static string CombineInFolder(string directory, string filename)
    {
      string combined = System.IO.Path.Combine(directory, filename);
      string baseFolder = System.IO.Path.GetFullPath(directory);
      // The trailing separator stops a sibling such as C:\Reports2 from matching the folder
      // C:\Reports.
      string prefix = baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? baseFolder : baseFolder + System.IO.Path.DirectorySeparatorChar;
      string fullPath = System.IO.Path.GetFullPath(combined);
      // Example: folder C:\Reports with name ..\x.docx resolves to C:\x.docx, which lacks the
      // prefix and is rejected; a rooted file name is caught the same way, since Path.Combine then
      // returns it alone. The comparison ignores case.
      if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("File name points outside the folder.", "filename");
      return combined;
    }
    private static void Save(Stream data, string path, FileMode fileMode)
    {
      if (string.IsNullOrWhiteSpace(path))
        throw new Exception("Path not set.");
      log.Trace("Saving file {FilePath} using mode {FileMode}",path,fileMode.ToString());
      // The configured mode decides whether an existing file is overwritten, appended to or an
      // error; the stream is copied from its current position.
      using (FileStream fileStream = new FileStream(path, fileMode))
      {
        data?.CopyTo(fileStream);
      }
    }
  }
}
