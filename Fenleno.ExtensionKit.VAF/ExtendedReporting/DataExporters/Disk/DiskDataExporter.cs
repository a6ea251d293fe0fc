/*
 * Writes an exported report stream to a file under a configured folder, optionally while
 * impersonating a configured account. ExportFromStream builds the file name and folder from
 * settings and expands placeholders against the source object when there is one. It then checks
 * that the combined path stays inside the folder and hands off to one of two Save overloads. The
 * authenticated overload runs the plain one inside an Impersonator scope, and the full file path
 * is returned.
 */
using System;
using System.IO;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Destination.Disk;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters.Disk
{
    public class DiskDataExporter : DataExporter
    {
        public DiskExportDestination Settings { get; set; }

        public DiskDataExporter
        (
            DiskExportDestination settings,
            MFiles.VAF.Common.ObjVerEx source
        ) : base(source)
        {
            Settings = settings;
        }

        public DiskDataExporter
        (
            DiskExportDestination settings,
            MFilesAPI.Vault vault
        ) : base(vault)
        {
            Settings = settings;
        }

        protected override string ExportFromStream
        (
            Stream data,
            string extension
        )
        {
            if (data == null)
            {
                return null;
            }

            // Missing settings become a default instance, so the folder check below decides
            // whether the export can go on.
            if (Settings == null)
            {
                Settings = new DiskExportDestination();
            }

            if (string.IsNullOrWhiteSpace(Settings.Folder))
            {
                throw new ArgumentException("Folder not set.");
            }
            

            var filename = Settings.Filename;
            if (Source != null)
            {
                filename = Source.ExpandPlaceholderText(filename ?? string.Empty, true, false);
            }

            // An empty or whitespace name after expansion falls back to a random GUID plus the
            // extension, giving "<guid>.pdf" for extension "pdf".
            filename = string.IsNullOrWhiteSpace(filename)
                ? $"{Guid.NewGuid()}.{extension}"
                : filename;
            
            var folder = Settings.Folder;
            if (Source != null)
            {
                folder = Source.ExpandPlaceholderText(folder ?? string.Empty, true, false);
            }

            folder = folder ?? ".\\";

            // Path.Combine returns the filename alone when it is rooted, and ".." segments can
            // climb out of the folder; the check below resolves both through GetFullPath.
            var path = Path.Combine(folder, filename);

            if (!IsInsideFolder(folder, path))
            {
                throw new ArgumentException("Filename must point to a file inside the configured folder.");
            }

            if (Settings.UseAuthentication)
            {
                Save(data, path, Settings.FileMode, Settings.Authentication);
            }
            else
            {
                Save(data, path, Settings.FileMode);
            }
            Log.Verbose("Created file {File}.", Settings?.Filename);

            return path;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator keeps a sibling such as C:\Reports2 from matching a root of
            // C:\Reports, and the comparison ignores case.
            var root = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        
        private static void Save
        (
            Stream data,
            string path,
            FileMode fileMode,
            Authentication auth
        )
        {
            if (auth == null)
            {
                throw new Exception("Authentication not set in configuration.");
            }

            // The write runs inside the impersonator's using scope, so the impersonator is
            // disposed as soon as the file is closed.
            using (var impersonator = new Impersonator(auth.Domain, auth.Username, auth.Password))
            {
                Save(data, path, fileMode);
            }
        }

        private static void Save
        (
            Stream data,
            string path,
            FileMode fileMode
        )
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new Exception("Path not set in configuration.");
            }
            
            // The configured FileMode decides whether an existing file is overwritten, appended to
            // or rejected. The file is opened before the null check, so a null stream still
            // creates or truncates it.
            using (var stream = new FileStream(path, fileMode))
            {
                if (data == null)
                {
                    return;
                }
                
                data.CopyTo(stream);
            }
        }
    }
}
