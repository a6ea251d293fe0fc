// An object to create whose new files are given as streams (ObjectFileToAdd), as Fenleno.ExtensionKit.Modules.DocumentAi
// (DocumentAiModule) and Fenleno.ExtensionKit.Modules.XmlProcessing (XmlProcessingHelpers) build it; the streams become files on disk only at commit time
// (Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule.CommitModifications: FilesToAdd, ConvertStreamsToObjectFiles).
using System;
using System.Collections.Generic;
using System.IO;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public partial class ObjectForCreation
    {
        /// <summary>
        /// New files given as streams; empty when the object gets no file or its files are given as SourceObjectFiles.
        /// </summary>
        public List<ObjectFileToAdd> FilesToAdd { get; set; } = new List<ObjectFileToAdd>();

        /// <summary>
        /// Properties are required; the files stay streams (FilesToAdd) and Files stays null.
        /// </summary>
        public ObjectForCreation(int type, IEnumerable<PropertyValue> properties, List<ObjectFileToAdd> filesToAdd, bool sfd)
            : this(type, properties)
        {
            FilesToAdd = filesToAdd ?? new List<ObjectFileToAdd>();
            SFD = sfd;
        }

        /// <summary>
        /// Writes each stream of FilesToAdd into the directory (from its start) and returns them as source files with
        /// their titles and extensions.
        /// </summary>
        public SourceObjectFiles ConvertStreamsToObjectFiles(DirectoryInfo directory)
        {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            directory.Create();
            var files = new SourceObjectFiles();
            foreach (var file in FilesToAdd ?? new List<ObjectFileToAdd>())
            {
                if (file?.File == null) continue;
                var extension = (file.Extension ?? "").TrimStart('.');
                var path = Path.Combine(directory.FullName, Guid.NewGuid().ToString("N") + (extension.Length > 0 ? "." + extension : ""));
                if (file.File.CanSeek) file.File.Position = 0;
                using (var target = System.IO.File.Create(path))
                    file.File.CopyTo(target);
                files.Add(-1, new SourceObjectFile { SourceFilePath = path, Title = file.Title, Extension = extension });
            }
            return files;
        }
    }
}
