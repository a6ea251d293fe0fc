/*
 * Tests that run data transfer rules end to end against a vault built in the test. Each test
 * creates documents, runs an export rule to a local or SFTP folder, then usually an import rule of
 * the same module that reads them back into another class. Every test builds its own vault and
 * module with the helpers below and runs rules by name through Run. It then checks the vault with
 * OfClass and FileText, or checks the target folder. Local files sit under a per-instance
 * temporary folder that Dispose removes; the SFTP tests clean up their remote folder themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using MappingBehavior = Fenleno.ExtensionKit.Modules.DataTransfer.Mapping.MappingBehavior;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using DuplicateDetectionRule = Fenleno.ExtensionKit.Common.Config.Common.Rules.DuplicateDetectionRule;
using SftpServerSettings = Fenleno.ExtensionKit.Modules.DataTransfer.Config.SftpServerSettings;
using TransferConfiguration = Fenleno.ExtensionKit.Modules.DataTransfer.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.DataTransfer on Fenleno.ExtensionKit.Common.NetworkFileTransfer/Fenleno.ExtensionKit.Common.Sftp: data transfer rules run as the scheduler runs them (no trigger object) behind the closed
    // licence gate, entered at ExecuteAndCommitLogic (the module's own step right after its Enabled check, RuleStep).
    public class TransferJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own uniquely
        /// named temporary folder and tests never see each other's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "transfer-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Recursive delete, because export and import tests leave nested folders and
            // downloaded files here; the check skips tests that never created the folder.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds a fresh vault with two classes on object type 0 and returns their IDs: "Invoice"
        /// holds the source documents and "Archived invoice" is the import target.
        /// </summary>
        private static (Vault vault, int invoice, int archived) TransferVault()
        {
            var vault = new Vault("Transfer vault", "{0F0F0F0F-0000-0000-0000-000000000301}");
            int invoice = vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Invoice", ObjectType = 0, NamePropertyDef = 0 }).ID;
            int archived = vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Archived invoice", ObjectType = 0, NamePropertyDef = 0 }).ID;
            return (vault, invoice, archived);
        }

        /// <summary>
        /// Creates a checked-in single-file document of the given class whose title is also the
        /// file name. The content is written to a local .txt file first, attached, and the local
        /// copy is then deleted so the folder holds no stray files.
        /// </summary>
        private void CreateDocument(Vault vault, int cls, string title, string content)
        {
            var path = Path.Combine(Directory.CreateDirectory(_dir).FullName, title + ".txt");
            File.WriteAllText(path, content);
            var props = new PropertyValues();
            // Property 100 is the class lookup and property 0 the name or title. These are the two
            // values CreateNewObjectEx needs here and the two that ClassIs and the duplicate
            // detection rule later match on.
            foreach (var (id, type, value) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, cls), (0, MFDataType.MFDatatypeText, title) })
            {
                var pv = new PropertyValue { PropertyDef = id };
                pv.TypedValue.SetValue(type, value);
                props.Add(-1, pv);
            }
            var files = new SourceObjectFiles();
            files.AddFile(title, "txt", path);
            // In CreateNewObjectEx the fourth argument marks the object as single-file and the
            // fifth checks it in on creation.
            vault.ObjectOperations.CreateNewObjectEx(0, props, files, true, true);
            File.Delete(path);
        }

        /// <summary>
        /// One-condition search: property 100 (class) equals the given class ID as a static lookup
        /// value. It selects the objects an export rule sends, and OfClass uses it to count objects
        /// of a class.
        /// </summary>
        private static Search ClassIs(int cls) => new Search
        {
            PropertyConditions = new List<ExtendedPropertyCondition>
            {
                new ExtendedPropertyCondition
                {
                    Property = new MFIdentifier(100),
                    Value = new TypedValueSetter { Mode = TypedValueSettingMode.Static, TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeLookup, Value = cls } }
                }
            }
        };

        /// <summary>
        /// Every rule is switched on and placed in a single group "G", so Run can pick any of them
        /// by name. Rules left disabled would not run even though CommitRule is entered past the
        /// module's own Enabled check.
        /// </summary>
        private static DataTransferModule Module(Vault vault, params DataTransferRule[] rules)
        {
            foreach (var r in rules) r.Enabled = true;
            var config = new TransferConfiguration { Enabled = true, RuleGroups = new List<DataTransferRuleGroup> { new DataTransferRuleGroup { Name = "G", Rules = rules.ToList() } } };
            return new DataTransferModule(null, config, new EnvironmentsConfiguration(), "TransferJobTests", vault, null);
        }

        /// <summary>
        /// Export of files plus metadata for every object of the given class. The SFTP settings are
        /// always attached but are only used when the transport is Sftp.
        /// </summary>
        private static DataTransferRule ExportRule(int cls, string folder, TransportType transport, DataTransferFolderStructure structure) => new DataTransferRule
        {
            Name = "Export", DataTransferMode = DataTransferMode.Export,
            Export = new Export
            {
                TransportType = transport, Folder = folder, ExportType = TransferType.FilesAndMetadata, FolderStructure = structure,
                SftpServerSettings = Sftp, ObjectsForExport = new List<Search> { ClassIs(cls) }
            }
        };

        /// <summary>
        /// Import of files plus metadata that keeps all properties but moves objects of type 0
        /// whose source class is named "Invoice" into the target class. The "__" separator joins
        /// the object prefix and the file name in flat layouts, as in "(0-1-1)__INV-1.txt".
        /// </summary>
        private static DataTransferRule ImportRule(int archived, string folder, TransportType transport, DataTransferFolderStructure structure) => new DataTransferRule
        {
            Name = "Import", DataTransferMode = DataTransferMode.Import,
            Import = new Import
            {
                TransportType = transport, Folder = folder, ImportType = TransferType.FilesAndMetadata, FolderStructure = structure,
                SftpServerSettings = Sftp, PrefixFileNameSeparator = "__",
                ObjectMappingRules = new List<ObjTypeMappingRule> { new ObjTypeMappingRule {
                    MappingBehavior = MappingBehavior.KeepAllProperties, SourceObjectType = new MappingSource { Id = 0 }, TargetObjType = new MFIdentifier(0),
                    SourceObjClass = new MappingSource { Name = "Invoice" }, TargetObjClass = new MFIdentifier(archived) } }
            }
        };

        /// <summary>
        /// Shared settings for every SFTP test; these tests need an SFTP server on the local host
        /// at port 22 with this account.
        /// </summary>
        private static readonly SftpServerSettings Sftp = new SftpServerSettings { Host = "127.0.0.1", Port = 22, Username = "sftptest", Password = "sftptest" };

        /// <summary>
        /// Calls CommitRule directly, so the result is non-null when the rule produced committed
        /// modifications. The tests for missing settings show that null means nothing was done.
        /// </summary>
        private static CommittedRuleVaultModifications Run(DataTransferModule module, Vault vault, string rule)
            => module.CommitRule(vault, null, null, rule, ExecutionContext.Internal, default);   // as a scheduled run: no trigger object

        private static List<ObjVerEx> OfClass(Vault vault, int cls) => ClassIs(cls).Find(vault, null, 60).ToList();

        /// <summary>
        /// GetFiles returns a one-based collection, so index 1 is the document's only file. It is
        /// downloaded over the same "download" path each time and returned as "title: content", the
        /// form the import assertions compare against.
        /// </summary>
        private string FileText(Vault vault, ObjVerEx obj)
        {
            var file = vault.ObjectFileOperations.GetFiles(obj.ObjVer)[1];
            var path = Path.Combine(Directory.CreateDirectory(_dir).FullName, "download");
            vault.ObjectFileOperations.DownloadFile(file.ID, file.Version, path);
            return file.Title + ": " + File.ReadAllText(path);
        }

        [Fact]
        public void ExportToLocalFolderThenImportIntoAnotherClass()
        {
            var (vault, invoice, archived) = TransferVault();
            CreateDocument(vault, invoice, "INV-1", "first invoice");
            CreateDocument(vault, invoice, "INV-2", "second invoice");
            var folder = Path.Combine(_dir, "export");
            var module = Module(vault, ExportRule(invoice, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy),
                ImportRule(archived, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy));
            Assert.False(module.Enabled);   // licence gate closed

            Assert.NotNull(Run(module, vault, "Export"));
            // Paths are made relative by stripping the folder and its separator, then sorted
            // ordinally so the list order is fixed: "INV-1.txt" sorts before "__metadata.json"
            // because 'I' precedes '_'.
            var written = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal);
            // The hierarchy layout gives each exported object its own subfolder holding its file
            // and a "__metadata.json" next to it.
            Assert.Equal(new[] { "(0-1-1)/INV-1.txt", "(0-1-1)/__metadata.json", "(0-2-1)/INV-2.txt", "(0-2-1)/__metadata.json" }, written);
            Assert.Contains("\"title\": \"INV-1\"", File.ReadAllText(Path.Combine(folder, "(0-1-1)", "__metadata.json")));

            // The import reads the same folder; the mapping rule sends both objects into the
            // archived class.
            Assert.NotNull(Run(module, vault, "Import"));
            var imported = OfClass(vault, archived).OrderBy(o => o.Title).ToList();
            // Sorting by title makes INV-1 come first; each imported object carries the original
            // file name and content.
            Assert.Equal(new[] { "INV-1: first invoice", "INV-2: second invoice" }, imported.Select(o => FileText(vault, o)));
            // Export without DeleteObjectAfterExport leaves the source objects in place, so the
            // invoice class still holds both.
            Assert.Equal(2, OfClass(vault, invoice).Count);   // the exported objects stay
        }

        [Fact]
        public void ExportToSftpThenImportIntoAnotherClass()
        {
            var (vault, invoice, archived) = TransferVault();
            CreateDocument(vault, invoice, "INV-1", "over sftp");
            // A unique remote folder per run keeps repeated or parallel runs from seeing each
            // other's files.
            var folder = "/home/sftptest/transfer" + Guid.NewGuid().ToString("N");
            var module = Module(vault, ExportRule(invoice, folder, TransportType.Sftp, DataTransferFolderStructure.Flat),
                ImportRule(archived, folder, TransportType.Sftp, DataTransferFolderStructure.Flat));
            // A separate connection lets the test list the remote folder and remove it afterwards,
            // independent of the module's own connection.
            var sftp = new Fenleno.ExtensionKit.Common.Sftp.SftpConnection("127.0.0.1", 22, "sftptest", "sftptest");
            try
            {
                Assert.NotNull(Run(module, vault, "Export"));
                // The flat layout puts every file in one folder, prefixed with the object's prefix
                // and the "__" separator instead of a subfolder.
                Assert.Equal(new[] { "(0-1-1)__INV-1.txt", "(0-1-1)__metadata.json" },
                    sftp.Client.ListDirectory(folder).Where(e => !e.IsDirectory).Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));

                Assert.NotNull(Run(module, vault, "Import"));
                Assert.Equal(new[] { "INV-1: over sftp" }, OfClass(vault, archived).Select(o => FileText(vault, o)));
            }
            finally
            {
                // Files are deleted first because DeleteDirectory is only given the folder, and
                // the folder must be empty for that to work; Disconnect then closes the test's own
                // connection.
                foreach (var e in sftp.Client.ListDirectory(folder).Where(e => !e.IsDirectory)) sftp.Client.DeleteFile(e.FullName);
                sftp.Client.DeleteDirectory(folder);
                sftp.Client.Disconnect();
            }
        }

        [Fact]
        public void FilesInAFolderBecomeObjectsOfTheConfiguredClassAndAreRemoved()
        {
            var (vault, _, archived) = TransferVault();
            var folder = Path.Combine(_dir, "inbox");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "scan-1.txt"), "one");
            File.WriteAllText(Path.Combine(folder, "scan-2.txt"), "two");
            // With ImportType Files there is no metadata: each file becomes a new object of the
            // configured type and class, titled by its file name without extension.
            // DeleteAfterImport then removes the source files.
            var import = new DataTransferRule { Name = "Files", DataTransferMode = DataTransferMode.Import, Import = new Import {
                TransportType = TransportType.FileShare, Folder = folder, ImportType = TransferType.Files, FolderStructure = DataTransferFolderStructure.Flat,
                ImportFileAsObjType = new MFIdentifier(0), ImportFileAsObjClass = new MFIdentifier(archived), DeleteAfterImport = true } };

            Assert.NotNull(Run(Module(vault, import), vault, "Files"));
            // The order of objects from the search is not fixed, so the texts are sorted before
            // comparing.
            Assert.Equal(new[] { "scan-1: one", "scan-2: two" }, OfClass(vault, archived).Select(o => FileText(vault, o)).OrderBy(t => t));
            // Both source files were removed after a successful import.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void ShortcutWrittenBesideAnImportedFileStaysWhenTheFileIsRemoved()
        {
            var (vault, _, archived) = TransferVault();
            var folder = Path.Combine(_dir, "inbox");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "scan-1.txt"), "one");
            // Same files-only import as above, but with CreateShortcut on and a URL shortcut type,
            // so a .url file is written next to each imported file.
            var import = new DataTransferRule { Name = "Files", DataTransferMode = DataTransferMode.Import, Import = new Import {
                TransportType = TransportType.FileShare, Folder = folder, ImportType = TransferType.Files, FolderStructure = DataTransferFolderStructure.Flat,
                ImportFileAsObjType = new MFIdentifier(0), ImportFileAsObjClass = new MFIdentifier(archived), DeleteAfterImport = true,
                CreateShortcut = true, Shortcut = new Shortcut { ShortcutType = Fenleno.ExtensionKit.Common.Shortcuts.ShortcutType.Url } } };

            Assert.NotNull(Run(Module(vault, import), vault, "Files"));
            Assert.Equal(new[] { "scan-1: one" }, OfClass(vault, archived).Select(o => FileText(vault, o)));
            // The source file is gone but its shortcut, named after it, stays in the folder.
            Assert.Equal(new[] { "scan-1.url" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void ExportWhoseMetadataCannotBeWrittenKeepsTheObject()
        {
            var (vault, invoice, _) = TransferVault();
            CreateDocument(vault, invoice, "INV-1", "first invoice");
            var folder = Path.Combine(_dir, "export");
            // A directory sitting on the metadata file's path makes writing that file fail for the
            // one exported object.
            Directory.CreateDirectory(Path.Combine(folder, "(0-1-1)", "__metadata.json"));   // the metadata path is taken by a folder
            var export = ExportRule(invoice, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy);
            // The export is told to delete objects after export, which is what the assertion below
            // checks does not happen after the failure.
            export.Export.DeleteObjectAfterExport = DeleteMode.Delete;

            // The result is not checked; the call must only return without throwing, and the
            // object must still exist.
            Run(Module(vault, export), vault, "Export");
            Assert.Single(OfClass(vault, invoice));
        }

        [Fact]
        public void ImportOfAnEmptyMetadataFileKeepsTheExportedFiles()
        {
            var (vault, invoice, archived) = TransferVault();
            CreateDocument(vault, invoice, "INV-1", "first invoice");
            var folder = Path.Combine(_dir, "export");
            var import = ImportRule(archived, folder, TransportType.FileShare, DataTransferFolderStructure.Flat);
            import.Import.DeleteAfterImport = true;
            var module = Module(vault, ExportRule(invoice, folder, TransportType.FileShare, DataTransferFolderStructure.Flat), import);
            Run(module, vault, "Export");
            // Emptying the metadata file leaves the exported data file with nothing to describe
            // it.
            File.WriteAllText(Path.Combine(folder, "(0-1-1)__metadata.json"), "");

            Run(module, vault, "Import");
            // No object is created from the empty metadata, and DeleteAfterImport removes neither
            // file, as both names are still listed.
            Assert.Empty(OfClass(vault, archived));
            Assert.Equal(new[] { "(0-1-1)__INV-1.txt", "(0-1-1)__metadata.json" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void DuplicateDetectionSkipsTheSecondImportOfTheSameObjects()
        {
            var (vault, invoice, archived) = TransferVault();
            CreateDocument(vault, invoice, "INV-1", "first invoice");
            var folder = Path.Combine(_dir, "export");
            var import = ImportRule(archived, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy);
            import.Import.CheckForDuplicates = true;
            import.Import.DuplicateDetectionRules = new[] { new DuplicateDetectionRule {
                // Two objects of type 0 count as duplicates when name (0) and class (100) match.
                // Skip means a second match is not created again.
                ObjType = new MFIdentifier(0), DuplicateBehavior = DuplicateObjectBehavior.Skip, UniqueProperties = new[] { new MFIdentifier(0), new MFIdentifier(100) } } };
            var module = Module(vault, ExportRule(invoice, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy), import);
            Run(module, vault, "Export");

            Assert.NotNull(Run(module, vault, "Import"));
            // The hierarchy import has no DeleteAfterImport, so the exported files are still there
            // for a second run. That run matches the object from the first run by name and
            // archived class and skips it.
            Assert.NotNull(Run(module, vault, "Import"));   // the duplicate counts as imported (skipped), nothing new is made
            Assert.Single(OfClass(vault, archived));
        }

        [Fact]
        public void FileTransferConnectionKeepsOverwritesOrAddsBesideAnExistingFile()
        {
            // Fenleno.ExtensionKit.Common.FileTransfer's connection (the newer API generation, used by archiving) over SFTP.
            var folder = "/home/sftptest/fsc" + Guid.NewGuid().ToString("N");
            // The SFTP settings leave the port unset, so the settings type's default applies; the
            // using declaration disposes the connection when the test ends.
            using var connection = new Fenleno.ExtensionKit.Common.FileTransfer.FileSystemConnection(
                new Fenleno.ExtensionKit.Common.FileTransfer.Config.SftpServerSettings { Host = "127.0.0.1", Username = "sftptest", Password = "sftptest" });
            connection.CreateDirectory(folder);
            var path = connection.CombinePaths(folder, "a.txt");
            try
            {
                // The first write creates a.txt. Skip then leaves it untouched, and CreateNew
                // writes beside it under a numbered name ("a-1.txt"), so a.txt still reads
                // "first".
                connection.CreateFile(path, "first");
                connection.CreateFile(path, "second", DuplicateBehavior.Skip);
                connection.CreateFile(path, "third", DuplicateBehavior.CreateNew);
                Assert.Equal("first", connection.ReadAllText(path));
                // Overwrite replaces a.txt's content, leaving two files: a-1.txt with "third" and
                // a.txt with "fourth", listed in ordinal order.
                connection.CreateFile(path, "fourth", DuplicateBehavior.Overwrite);
                Assert.Equal(new[] { "a-1.txt: third", "a.txt: fourth" },
                    connection.GetDirectoryFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => connection.GetFileName(f) + ": " + connection.ReadAllText(f)));
            }
            finally
            {
                // Removes every file before the directory itself, as in the other SFTP test.
                foreach (var f in connection.GetDirectoryFiles(folder)) connection.DeleteFile(f);
                connection.DeleteDirectory(folder);
            }
        }

        [Fact]
        public void EventContextsAndMissingSettingsRunNothing()
        {
            var (vault, invoice, _) = TransferVault();
            CreateDocument(vault, invoice, "INV-1", "first invoice");
            var folder = Path.Combine(_dir, "export");
            var export = ExportRule(invoice, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy);
            var noTransport = ExportRule(invoice, folder, TransportType.FileShare, DataTransferFolderStructure.Hierarchy);
            noTransport.Name = "NoTransport";
            // Clearing the transport type leaves an export rule with nothing to send through.
            noTransport.Export.TransportType = null;
            // An import-mode rule with no Import settings at all.
            var noImport = new DataTransferRule { Name = "NoImport", DataTransferMode = DataTransferMode.Import };
            var module = Module(vault, export, noTransport, noImport);

            // Rules run only in the MFiles/Internal contexts; the event context is refused.
            var ex = Assert.Throws<DataTransferException>(() => module.CommitRule(vault, null, null, "Export", ExecutionContext.FromEvent, default));
            // The event context is refused before any rule work starts, with this exact message.
            Assert.Equal("Data Transfer rules cannot be executed in event handler.", ex.Message);
            // A rule without transport or without import settings reports no output and writes nothing.
            Assert.Null(Run(module, vault, "NoTransport"));
            Assert.Null(Run(module, vault, "NoImport"));
            // Neither the refused run nor the two incomplete rules created the export folder.
            Assert.False(Directory.Exists(folder));
        }
    }
}
