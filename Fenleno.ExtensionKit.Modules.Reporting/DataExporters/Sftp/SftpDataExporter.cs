/*
 * Uploads a report stream to an SFTP server. ExportFromStream requires host, path, username and
 * password in the settings, expands placeholders in them and in the port and file name against the
 * source object when set, applies fallbacks, and passes the results to Save. Save connects,
 * uploads to the joined remote path and returns that path. The client is disposed by its using
 * block whether or not the upload succeeds.
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using NLog;
using Renci.SshNet;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Sftp;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Sftp
{
  public class SftpDataExporter : DataExporter
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    public SftpExportDestination Settings { get; set; }
    public SftpDataExporter(SftpExportDestination settings, ObjVerEx source) : base(source)
    {
      Settings = settings;
    }
    public SftpDataExporter(SftpExportDestination settings, MFilesAPI.Vault vault) : base(vault)
    {
      Settings = settings;
    }
    protected override string ExportFromStream(Stream data, string extension)
    {
      if (data == null)
        return null;

      //If no export information is configured, we use default values, so we at least get an export
      if (Settings == null) Settings = new SftpExportDestination();
      //Validate required credential information
      if (string.IsNullOrWhiteSpace(Settings.Host))
        throw new ArgumentException("Host not set.");
      // Like the host check, these run on the raw settings before placeholder expansion.
      if (string.IsNullOrWhiteSpace(Settings.Path))
        throw new ArgumentException("Path not set.");
      if (string.IsNullOrWhiteSpace(Settings.Username))
        throw new ArgumentException("Username not set.");
      if (string.IsNullOrWhiteSpace(Settings.Password))
        throw new ArgumentException("Password not set.");
      //Expand placeholders for dynamic values
      string host = Settings.Host;
      if (Source != null) host = Source.ExpandPlaceholderText(host ?? string.Empty);
      // A host that expands to blank is replaced with a GUID followed by "." and the extension,
      // the same fallback used for username, password and file name.
      host = string.IsNullOrWhiteSpace(host)? $"{Guid.NewGuid()}.{extension}" : host;
      string portText = Settings.Port;
      if (Source != null) portText = Source.ExpandPlaceholderText(portText);
      // A blank port defaults to "22".
      portText = string.IsNullOrWhiteSpace(portText) ? "22" : portText;
      // On a parse failure, such as "22x", TryParse leaves port at 0 and only a warning is logged;
      // the connection is then attempted on port 0.
      if (!int.TryParse(portText, out var port)) log.Warn("Failed to parse string value of port: {SettingsPort} to integer value.", portText);
      string directory = Settings.Path;
      if (Source != null) directory = Source.ExpandPlaceholderText(directory ?? string.Empty);
      // A null expansion result falls back to ".\".
      directory = directory ?? ".\\";
      string username = Settings.Username;
      if (Source != null) username = Source.ExpandPlaceholderText(username ?? string.Empty);
      username = string.IsNullOrWhiteSpace(username) ? $"{Guid.NewGuid()}.{extension}" : username;
      string password = Settings.Password;
      if (Source != null) password = Source.ExpandPlaceholderText(password ?? string.Empty);
      password = string.IsNullOrWhiteSpace(password) ? $"{Guid.NewGuid()}.{extension}" : password;
      string filename = Settings.Filename;
      if (Source != null) filename = Source.ExpandPlaceholderText(filename ?? string.Empty);
      filename = string.IsNullOrWhiteSpace(filename) ? $"{Guid.NewGuid()}.{extension}" : filename;
      return Save(host, username, password, data, filename, directory, port, Settings.FileMode);
    }
    static string Save(
      string host,
      string username,
      string password,
      Stream data,
      string filename,
      string directory,
      int port,
      FileMode fileMode)
    {
      if (string.IsNullOrWhiteSpace(directory))
        throw new ArgumentNullException("directory", "Folder not set.");
      if (string.IsNullOrWhiteSpace(filename))
        throw new ArgumentNullException("filename", "File not set.");
      // The remote path is always joined with a forward slash, whatever the local separator is.
      string remotePath = directory.TrimEnd('/', '\\') + "/" + filename;
      using (SftpClient sftpClient = new SftpClient(host, port, username, password))
      {
        log.Trace("Connecting to host: {Host}, port: {Port}", host, port);
        // Connect runs outside the try, so a connection failure reaches the caller without the
        // warning below.
        sftpClient.Connect();
        try
        {
          log.Trace("Uploading report: {Report} in folder: {Folder}.", filename, directory);
          // The upload reads from the stream's current position; null means no progress callback.
          sftpClient.UploadFile(data, remotePath, null);
        }
        catch (Exception ex)
        {
          // Upload errors are logged and passed on to the caller.
          log.Warn("Error connecting to {Host}. {Ex}", host, ex);
          // Rethrowing with throw keeps the original stack trace.
          throw;
        }
      }
      log.Trace("Created file {File}.", filename);
      return remotePath;
    }
  }
}
