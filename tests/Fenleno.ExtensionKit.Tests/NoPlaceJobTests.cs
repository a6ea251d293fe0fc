// Extension methods (Fenleno.ExtensionKit.Modules.ExtensionMethods/Fenleno.ExtensionKit.VAF), logging (Fenleno.ExtensionKit.VAF), insights backup (Fenleno.ExtensionKit.Modules.Insights), archiving (Fenleno.ExtensionKit.Modules.Archiving), embedded dashboards
// (Fenleno.ExtensionKit.Modules.EmbeddedDashboards). The licence refuses: jobs go in at the module's own step right after Enabled (RuleStep).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.Archiving;
using Fenleno.ExtensionKit.Modules.Archiving.Config;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Compress;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Config;
using Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Enums;
using Fenleno.ExtensionKit.Modules.Insights;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;
using Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.VAF.ExtensionMethods;
using Fenleno.ExtensionKit.VAF.Logging;
using Fenleno.VaultHost;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using FileLogSink = Fenleno.ExtensionKit.Common.Config.Logging.FileLogSink;
using VafValueFrom = Fenleno.ExtensionKit.VAF.Config.Common.ValueFrom;
using BackupVaultSettings = Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup.VaultSettings;
using ExtMethodsConfiguration = Fenleno.ExtensionKit.VAF.Config.ExtensionMethods.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so the static module fields set by a
    /// hosted run are not replaced by another test partway through.
    /// </summary>
    [Collection("VaultHost")]   // the host test: VaultApplication keeps its modules in static fields
    public class NoPlaceJobTests
    {
        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time; going two folders up
        /// from its directory reaches the repository root, where examples/vault.json is read.
        /// </summary>
        private static string Root([System.Runtime.CompilerServices.CallerFilePath] string here = "")
            => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));

        /// <summary>
        /// Each call makes a new uniquely named folder under the system temp path, so files written
        /// by Create and Read never collide between calls or tests; the folders are not removed.
        /// </summary>
        private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "npj-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Builds one property value of the given definition ID and type; it is used for the class,
        /// the title, and for backdating the backup's timestamp.
        /// </summary>
        private static PropertyValue Value(int pd, MFDataType type, object value)
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            return p;
        }

        private static byte[] B(string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// Creates a checked-in document of object type 0 and class 0 titled title, with each
        /// (name, content) pair written to a temp file and added as a source file, so "a.txt"
        /// becomes a file titled "a" with extension "txt". The fourth argument is false, so any
        /// number of files, including none, can be attached.
        /// </summary>
        private static ObjVerEx Create(Vault vault, string title, params (string name, byte[] content)[] files)
        {
            var props = new PropertyValues();
            props.Add(-1, Value(100, MFDataType.MFDatatypeLookup, 0));
            props.Add(-1, Value(0, MFDataType.MFDatatypeText, title));
            var sources = new SourceObjectFiles();
            var dir = TempDir();
            foreach (var (name, content) in files)
            {
                File.WriteAllBytes(Path.Combine(dir, name), content);
                // The extension is passed without its dot, since Path.GetExtension returns ".txt".
                sources.AddFile(Path.GetFileNameWithoutExtension(name), Path.GetExtension(name).TrimStart('.'), Path.Combine(dir, name));
            }
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, sources, false, true));
        }

        /// <summary>
        /// Wraps the latest checked-in version, so reads made after a rule runs see any version the
        /// rule saved.
        /// </summary>
        private static ObjVerEx Latest(Vault vault, ObjID id) => new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(id, false, true));

        /// <summary>
        /// Returns the display text of property pd on the latest version, or null when IndexOf
        /// gives no position above 0.
        /// </summary>
        private static string Text(Vault vault, ObjID id, int pd)
        {
            var props = Latest(vault, id).Properties;
            return props.IndexOf(pd) > 0 ? props.SearchForProperty(pd).TypedValue.DisplayValue : null;
        }

        /// <summary>
        /// Downloads one file version to a fresh temp path and returns its bytes, so the tests can
        /// compare the contents the modules wrote.
        /// </summary>
        private static byte[] Read(Vault vault, ObjectFile file)
        {
            var path = Path.Combine(TempDir(), "f");
            vault.ObjectFileOperations.DownloadFile(file.ID, file.Version, path);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Every CommitRule call below runs as an external call for the after-check-in event.
        /// </summary>
        private const ExecutionContext External = ExecutionContext.External;
        private const MFEventHandlerType AfterCheckIn = MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize;

        private static string ObjVerString(ObjVerEx o) => $"({o.ObjVer.Type}-{o.ObjVer.ID}-{o.ObjVer.Version})";

        /// <summary>
        /// Runs the host on the example vault description with a configuration that enables
        /// ExtensionMethods with one rule, plus VafLogging. The rule is then committed through the
        /// static module that VaultApplication holds after the run, against object (0-1-1). Finally
        /// the objects, queues and dashboard steps print to output, which the asserts search.
        /// </summary>
        [Fact]
        public void HostedApplicationsExtensionMethodRuleQueuesARunOnceTaskAndTheDashboardShowsTheLoggingSection()
        {
            var config = @"{ ""ExtensionMethods"": { ""Enabled"": true, ""RuleGroups"": [ { ""Name"": ""G"", ""Enabled"": true, ""Rules"": [
                { ""Name"": ""Queue run-once"", ""Enabled"": true, ""ExtensionMethod"": { ""Name"": ""ExecuteRunOnceCommand"", ""Input"": ""Extension methods"" },
                  ""Property"": { ""ID"": 1001 } } ] } ] },
                ""VafLogging"": { ""Enabled"": true } }";
            var output = new StringWriter();
            var host = new Host(output);
            // CommitRule below goes through the static ExtensionMethodsModule after this run, so
            // Run has to come first and return 0.
            Assert.Equal(0, host.Run(File.ReadAllText(Path.Combine(Root(), "examples", "vault.json")), config, "[]"));
            Fenleno.ExtensionKit.VAF.VaultApplication.ExtensionMethodsModule.CommitRule(host.Vault, "(0-1-1)", null, "Queue run-once", External, MFEventHandlerType.MFEventHandlerVaultExtensionMethod);
            // Each step writes to the same StringWriter, and the asserts search the whole text, so
            // the order of the steps does not affect them.
            foreach (var op in new[] { "objects", "queues", "dashboard" })
                host.RunStep(new Newtonsoft.Json.Linq.JObject { ["op"] = op });
            var text = output.ToString();
            // The rule called ExecuteRunOnceCommand, which queued a run-once task; its id went into the invoice number.
            var task = System.Text.RegularExpressions.Regex.Match(text, @"RunOnce/RunOnce (\{[0-9A-F-]+\})").Groups[1].Value;
            Assert.NotEmpty(task);
            // The rule's target property 1001 must show that same task id in the objects listing.
            Assert.Contains("1001 = " + task, text);
            Assert.Contains("<h2>Logging</h2>", text);
        }

        /// <summary>
        /// Runs one rule three times; it writes an extension method's output into Result. Only the
        /// last run, with source input and a method the vault answers, calls anything, and it
        /// stores "echo:Order 7".
        /// </summary>
        [Fact]
        public void RuleStoresTheResultOfTheCallWithExpandedInputAndSkipsWhatItCannotCall()
        {
            var vault = new Vault("Ext method vault", "{0F0F0F0F-0000-0000-0000-000000005501}");
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Result";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            int result = vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
            // This handler answers only Echo, returning its input with a prefix and marking the
            // call handled; any other method name stays unhandled.
            vault.VaultEvent += (s, e) =>
            {
                if (e.ExtensionMethodName == "Echo") { e.Output = "echo:" + e.Input; e.Handled = true; }
            };
            // The settings and rule objects are shared with the module, so changing settings
            // between runs changes what the next CommitRule does.
            var settings = new ExtensionMethodSettings { Name = "Echo", Input = "%PROPERTY_0%", ValueFrom = VafValueFrom.VaultSearch };
            var rule = new ExtensionMethodRule { Name = "R", Enabled = true, Property = new MFIdentifier(result), ExtensionMethodSettings = settings };
            var config = new ExtMethodsConfiguration { Enabled = true, RuleGroups = new List<RuleGroup<ExtensionMethodRule>>
                { new RuleGroup<ExtensionMethodRule> { Name = "G", Enabled = true, Rules = new List<ExtensionMethodRule> { rule } } } };
            var module = new ExtensionMethodsModule(null, config, new EnvironmentsConfiguration(), "NoPlaceJobTests", vault, null);
            var obj = Create(vault, "Order 7");
            // Each run passes the version Create returned, which is version 1.
            void Run() => module.CommitRule(vault, ObjVerString(obj), null, "R", External, AfterCheckIn);

            Run();   // input from the vault search result, but there is none: nothing is called
            settings.ValueFrom = VafValueFrom.Source;
            settings.Name = "NoSuchMethod";
            Run();   // the vault has no such method: logged and swallowed
            // Still version 1: neither of the first two runs saved anything to the object.
            Assert.Equal(1, Latest(vault, obj.ObjID).ObjVer.Version);

            settings.Name = "Echo";
            Run();
            // Property 0 is the title, so the input %PROPERTY_0% was expanded to "Order 7" before
            // the call.
            Assert.Equal("echo:Order 7", Text(vault, obj.ObjID, result));
        }

        /// <summary>
        /// Builds a Serilog logger with a file sink, a disabled event log sink, a named value
        /// storage sink and enrichment. It writes debug, information and warning events inside a
        /// module and rule context and one event outside it, then checks each output. Disposing the
        /// logger before reading flushes the file sinks.
        /// </summary>
        [Fact]
        public void FileSinkSplitsLevelsIntoFoldersAndModuleEventsGoToNamedValueStorage()
        {
            var folder = TempDir();
            var vault = new Vault("Logging vault", "{0F0F0F0F-0000-0000-0000-000000005601}");
            // MinimumLevel.Verbose lets every event reach the sinks, so any filtering seen below
            // comes from the sinks themselves.
            var logger = new LoggerConfiguration().MinimumLevel.Verbose()
                .TryWriteToFiles("NoPlaceJobTests", new FileLogSink { Folder = folder })
                .TryWriteToEventLog("NoPlaceJobTests", 8000, new Fenleno.ExtensionKit.VAF.Config.Logging.EventLogSink { Enabled = false })
                .TryWriteToNamedValueStorage("NoPlaceJobTests", vault)
                .TryEnrich("NoPlaceJobTests", vault.GetGUID(), "S1")
                .CreateLogger();
            // ModuleKey and Rule are pushed onto the log context only for the three events inside
            // the using blocks; "no module" is written after they are popped.
            using (LogContext.PushProperty("ModuleKey", "Archiving"))
            using (LogContext.PushProperty("Rule", "Pack"))
            {
                logger.Debug("detail {N}", 1);
                logger.Information("packed {File}", "bundle.zip");
                logger.Warning("slow {Ms}", 900);
            }
            logger.Information("no module");
            logger.Dispose();

            // Each level folder must hold exactly one file; Single throws otherwise.
            string Log(string level) => File.ReadAllText(Directory.GetFiles(Path.Combine(folder, level)).Single());
            // Debug output lands in the verbose folder with the [DBG] level marker.
            Assert.Contains("[DBG]", Log("verbose"));
            // The rule name from the context is written in brackets before the message, and string
            // values appear without quotes in the file.
            Assert.Contains("[Pack] packed bundle.zip", Log("info"));
            // The info file does not receive debug events.
            Assert.DoesNotContain("detail", Log("info"));
            Assert.Contains("slow 900", Log("warning"));

            // Only Information and above of a module reach its events in named value storage, newest first.
            var events = vault.GetEventsFromNVS("ArchivingEvents");
            // Newest first puts the warning before the information event; here the string value
            // keeps its quotes, unlike in the file output.
            Assert.Equal(new[] { "slow 900", "packed \"bundle.zip\"" }, events.Select(e => e.Message).ToArray());
            // The Rule pushed onto the log context is stored with each event.
            Assert.Equal("Pack", events[0].Rule);

            // The program's own section, VafLogging, with a file target, handed to the log manager as the VAF does.
            var vafLog = Path.Combine(folder, "vaf.log");
            // The JSON sets up one enabled file target whose FileName points into the test folder;
            // the result is cast to the logging-configuration interface to get the settings handed
            // to the log manager.
            var app = Newtonsoft.Json.JsonConvert.DeserializeObject<Fenleno.ExtensionKit.VAF.Config.Configuration>(
                "{\"VafLogging\":{\"Enabled\":true,\"FileTargetConfigurations\":[{\"Enabled\":true,\"Name\":\"f\",\"FileName\":\"" + vafLog + "\"}]}}");
            var manager = new MFiles.VAF.Configuration.Logging.NLog.NLogLogManager();
            manager.Initialize(vault, ((MFiles.VAF.Extensions.Configuration.IConfigurationWithLoggingConfiguration)app).GetLoggingConfiguration());
            manager.GetLogger("Fenleno").Info("configured {0}", "VafLogging");
            // Shutdown comes before the read so the line is in the file; the assert checks the
            // level, logger name and formatted message joined by | characters.
            manager.Shutdown();
            Assert.Contains("|INFO|Fenleno|configured VafLogging", File.ReadAllText(vafLog));

            // No folder, or the sink disabled: no file logging is added.
            var plain = new LoggerConfiguration();
            // A folder of only whitespace counts as no folder, and the same configuration instance
            // comes back unchanged.
            Assert.Same(plain, plain.TryWriteToFiles("x", new FileLogSink { Folder = " " }));
            Assert.Same(plain, plain.TryWriteToFiles("x", new FileLogSink { Enabled = false, Folder = folder }));
        }

        /// <summary>
        /// Backs up the stored configuration to each enabled, configured destination, then checks
        /// cleanup by retention. Four settings are listed: a vault destination, a named value
        /// storage destination, a disabled copy of the vault one, and a vault destination without
        /// settings. Only one backup object results, so the disabled and unconfigured entries add
        /// nothing.
        /// </summary>
        [Fact]
        public void BackupGoesToEachEnabledDestinationAndOldVaultBackupsAreCleanedUp()
        {
            var vault = new Vault("Insights vault", "{0F0F0F0F-0000-0000-0000-000000004501}");
            // This JSON is what the backup must copy exactly into the file checked below.
            vault.NamedValueStorageOperations.SetNamedValues(MFNamedValueType.MFSystemAdminConfiguration, "Fenleno.ExtensionKit.VAF.VaultApplication",
                new NamedValues { ["configuration"] = "{\"Archiving\":{\"Enabled\":true}}" });
            var toVault = new ConfigurationBackupSettings { BackupDestination = BackupDestination.Vault, SaveToVault = new BackupVaultSettings { ObjType = new MFIdentifier(0), Class = new MFIdentifier(0), BackupFileRetention = 30 } };
            var config = new Fenleno.ExtensionKit.Modules.Insights.Config.Configuration
            {
                Enabled = true,
                BackupSettings = new List<ConfigurationBackupSettings>
                {
                    toVault,
                    new ConfigurationBackupSettings { BackupDestination = BackupDestination.NamedValueStorage, SaveToNvs = new NvsSettings() },
                    new ConfigurationBackupSettings { Enabled = false, BackupDestination = BackupDestination.Vault, SaveToVault = toVault.SaveToVault },
                    new ConfigurationBackupSettings { BackupDestination = BackupDestination.Vault }   // not configured: warned, skipped
                }
            };
            var module = new InsightsModule(null, config, new EnvironmentsConfiguration(), "NoPlaceJobTests", vault, null);
            Assert.False(module.Enabled);
            // The background task exits at the Enabled check before backing up, so no objects
            // exist yet.
            module.ExecuteInBackground(vault, 1);   // stops at the closed gate
            Assert.Empty(Objects(vault));

            // The backup step the task reaches below the gate.
            typeof(InsightsModule).GetMethod("ExecuteBackup", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(module, new object[] { config.BackupSettings, vault, 1 });
            // Exactly one backup object, from the first vault setting.
            var backup = Objects(vault).Single();
            Assert.StartsWith("Extension Kit configuration ", backup.Title);
            var file = backup.Info.Files.Cast<ObjectFile>().Single();
            Assert.Equal("{\"Archiving\":{\"Enabled\":true}}", Encoding.UTF8.GetString(Read(vault, file)));
            // The named value storage destination writes under the application name plus
            // ".Insights", with a key starting "configuration_".
            Assert.Contains(vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFSystemNamedValueStore, "Fenleno.ExtensionKit.VAF.VaultApplication.Insights").Names.Cast<string>(),
                k => k.StartsWith("configuration_"));

            // Cleanup keeps a backup younger than the retention and deletes an older one.
            var exporter = new VaultBackupExporter(toVault.SaveToVault, vault);
            // The backup was just created, so it is kept.
            exporter.Cleanup();
            Assert.Single(Objects(vault));
            // Setting property 20 to 31 days ago, one day past the 30-day retention, makes the
            // next cleanup delete the backup.
            vault.ObjectPropertyOperations.SetProperty(backup.ObjVer, Value(20, MFDataType.MFDatatypeTimestamp, DateTime.Today.AddDays(-31)));
            exporter.Cleanup();
            Assert.Empty(Objects(vault));
        }

        /// <summary>
        /// Lists every object in the vault that is not deleted, with no other filter.
        /// </summary>
        private static List<ObjVerEx> Objects(Vault vault)
        {
            var search = new MFSearchBuilder(vault);
            search.Deleted(false);
            return search.FindEx();
        }

        /// <summary>
        /// Source for archive rules: the files of the object that triggered the rule whose names
        /// match the wildcard, so "*.txt" picks a.txt and b.txt but not c.csv.
        /// </summary>
        private static ArchiveActionSource FromTrigger(string wildcard) => new ArchiveActionSource
        {
            Type = FileLocationType.Vault,
            VaultSource = new ArchiveActionVaultSource { Type = VaultSourceType.TriggerSource, FilenameWildcardsConfig = new EkPlaceholderText[] { wildcard } }
        };

        /// <summary>
        /// Wraps one rule in an enabled group named G; a new module is built for each call, so a
        /// rule changed after the first run is used as it now stands.
        /// </summary>
        private static ArchivingModule Archiving(Vault vault, ArchivingRule rule) => new ArchivingModule(null,
            new Fenleno.ExtensionKit.Modules.Archiving.Config.Configuration
            {
                Enabled = true,
                RuleGroups = new List<ArchivingRuleGroup> { new ArchivingRuleGroup { Name = "G", Enabled = true, Rules = new List<ArchivingRule> { rule } } }
            }, new EnvironmentsConfiguration(), "NoPlaceJobTests", vault, null);

        [Fact]
        public void CompressRuleAddsAZipOfTheMatchingFilesToTheTriggerObject()
        {
            var vault = new Vault("Archiving vault", "{0F0F0F0F-0000-0000-0000-000000004201}");
            var obj = Create(vault, "Report", ("a.txt", B("alpha")), ("b.txt", B("beta")), ("c.csv", B("x,y")));
            var rule = new ArchivingRule
            {
                Name = "Pack", Enabled = true, Type = ArchivingActionType.Compress,
                CompressActionConfig = new CompressActionConfig
                {
                    Format = CompressFormat.Zip, ArchiveFilename = "bundle", Source = FromTrigger("*.txt"),
                    Destination = new CompressActionDestination { Mode = FileLocationType.Vault, ReplaceBehaviour = DuplicateBehavior.Overwrite,
                        VaultDestination = new ArchiveActionVaultDestination { Type = VaultDestinationType.TriggerSource } }
                }
            };
            Archiving(vault, rule).CommitRule(vault, ObjVerString(obj), null, "Pack", External, AfterCheckIn);

            // Single with a predicate throws if the rule added no zip or more than one.
            var zip = Latest(vault, obj.ObjID).Info.Files.Cast<ObjectFile>().Single(f => f.Extension == "zip");
            Assert.Equal("bundle", zip.Title);
            // Entries with an empty Name are folder entries, so they are filtered out before the
            // file names are compared.
            using (var archive = new ZipArchive(new MemoryStream(Read(vault, zip))))
                Assert.Equal(new[] { "a.txt", "b.txt" }, archive.Entries.Select(e => e.Name).Where(n => n != "").OrderBy(n => n).ToArray());

            // To the SFTP server instead (sshd on this machine); the vault object is left as it is.
            var name = "bundle-" + Guid.NewGuid().ToString("N");
            // A unique archive name keeps repeated runs from meeting a file left on the server by
            // an earlier run.
            rule.CompressActionConfig.ArchiveFilename = name;
            rule.CompressActionConfig.Destination = new CompressActionDestination { Mode = FileLocationType.Sftp, ReplaceBehaviour = DuplicateBehavior.Overwrite,
                SftpDestination = new SftpSettings { Host = "127.0.0.1", Port = 22, Username = "sftptest", Password = "sftptest", Path = "/home/sftptest" } };
            // The object string uses the latest version, which now includes the first zip.
            Archiving(vault, rule).CommitRule(vault, ObjVerString(Latest(vault, obj.ObjID)), null, "Pack", External, AfterCheckIn);
            using (var sftp = new Renci.SshNet.SftpClient("127.0.0.1", 22, "sftptest", "sftptest"))
            {
                sftp.Connect();
                using (var archive = new ZipArchive(new MemoryStream(sftp.ReadAllBytes($"/home/sftptest/{name}.zip"))))
                    Assert.Equal(2, archive.Entries.Count(e => e.Name != ""));
                // The uploaded file is removed so the server folder is left as it was.
                sftp.DeleteFile($"/home/sftptest/{name}.zip");
            }
            // Still one zip on the object, so sending to SFTP neither added nor replaced a vault
            // file.
            Assert.Single(Latest(vault, obj.ObjID).Info.Files.Cast<ObjectFile>(), f => f.Extension == "zip");
        }

        /// <summary>
        /// Unzips in.zip from the trigger object into one new object per entry, titled by the entry
        /// name without its extension; note.txt does not match "*.zip". With Skip as the duplicate
        /// behaviour, the existing object titled "two" prevents a second one, so three objects
        /// remain: one, Parcel and two.
        /// </summary>
        [Fact]
        public void DecompressRuleCreatesOneObjectPerFileAndSkipsDuplicates()
        {
            var vault = new Vault("Unarchiving vault", "{0F0F0F0F-0000-0000-0000-000000004202}");
            var zip = new MemoryStream();
            // leaveOpen is true, so the MemoryStream stays usable after the archive is disposed,
            // which completes the zip; ToArray below then gets the whole file.
            using (var z = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using (var w = new StreamWriter(z.CreateEntry("one.txt").Open())) w.Write("1");
                using (var w = new StreamWriter(z.CreateEntry("two.txt").Open())) w.Write("2");
            }
            var parcel = Create(vault, "Parcel", ("in.zip", zip.ToArray()), ("note.txt", B("n")));
            // An object with the same title as a zip entry, carrying no files, is enough to count
            // as the duplicate that gets skipped.
            Create(vault, "two");   // already there
            var rule = new ArchivingRule
            {
                Name = "Unpack", Enabled = true, Type = ArchivingActionType.Decompress,
                DecompressActionConfig = new DecompressActionConfig
                {
                    Format = DecompressFormat.Zip, Source = FromTrigger("*.zip"),
                    Destination = new DecompressActionDestination { Mode = FileLocationType.Vault, ReplaceBehaviour = DuplicateBehavior.Overwrite,
                        VaultDestination = new DecompressActionVaultDestination { Type = VaultDestinationType.NewObject, CreateEachFileAsSeparateObject = true,
                            DuplicateObjectBehavior = DuplicateBehavior.Skip,
                            NewObjectSettings = new ArchiveActionNewObjectSettings { ObjectType = new MFIdentifier(0), ObjectClass = new MFIdentifier(0), SingleFile = true } } }
                }
            };
            Archiving(vault, rule).CommitRule(vault, ObjVerString(parcel), null, "Unpack", External, AfterCheckIn);

            Assert.Equal(new[] { "one", "Parcel", "two" }, Objects(vault).Select(o => o.Title).OrderBy(t => t).ToArray());
            var one = Objects(vault).Single(o => o.Title == "one");
            // The new object carries the entry's content as its only file.
            Assert.Equal("1", Encoding.UTF8.GetString(Read(vault, one.Info.Files.Cast<ObjectFile>().Single())));
        }

        /// <summary>
        /// An existing bundle.pdf shares the title "bundle" with the archive to be written. With
        /// Overwrite, the pdf keeps its content and the zip is added beside it, so only a file with
        /// the same title and the same extension would be replaced.
        /// </summary>
        [Fact]
        public void OverwritingArchiveIsAddedBesideAFileOfTheSameTitleWithAnotherExtension()
        {
            var vault = new Vault("Archiving beside vault", "{0F0F0F0F-0000-0000-0000-000000004211}");
            var obj = Create(vault, "Report", ("a.txt", B("alpha")), ("bundle.pdf", B("%PDF-1.4")));
            var rule = new ArchivingRule
            {
                Name = "Pack", Enabled = true, Type = ArchivingActionType.Compress,
                CompressActionConfig = new CompressActionConfig
                {
                    Format = CompressFormat.Zip, ArchiveFilename = "bundle", Source = FromTrigger("*.txt"),
                    Destination = new CompressActionDestination { Mode = FileLocationType.Vault, ReplaceBehaviour = DuplicateBehavior.Overwrite,
                        VaultDestination = new ArchiveActionVaultDestination { Type = VaultDestinationType.TriggerSource } }
                }
            };
            Archiving(vault, rule).CommitRule(vault, ObjVerString(obj), null, "Pack", External, AfterCheckIn);

            var files = Latest(vault, obj.ObjID).Info.Files.Cast<ObjectFile>().ToList();
            Assert.Equal("%PDF-1.4", Encoding.UTF8.GetString(Read(vault, files.Single(f => f.Extension == "pdf"))));
            Assert.Single(files, f => f.Title == "bundle" && f.Extension == "zip");
        }

        /// <summary>
        /// ExpandUrl replaces %PROPERTY_0% with the object's title and leaves a % that starts no
        /// placeholder, as in pct=50%, unchanged. With no object the plain text comes back
        /// unexpanded, Rich mode reads UrlPlaceholderText instead of UrlPlainText, and a dashboard
        /// with no URL set gives the empty string.
        /// </summary>
        [Fact]
        public void FloatingDashboardUrlIsExpandedFromTheSelectedObject()
        {
            var vault = new Vault("Dashboards vault", "{0F0F0F0F-0000-0000-0000-000000004401}");
            var obj = Create(vault, "Plant 4");
            var plain = new FloatingDashboard { UrlEditorType = UrlTextEditorType.Plain, UrlPlainText = "https://bi.local/?q=%PROPERTY_0%&pct=50%" };
            Assert.Equal("https://bi.local/?q=Plant 4&pct=50%", plain.ExpandUrl(obj));
            Assert.Equal("https://bi.local/?q=%PROPERTY_0%&pct=50%", plain.ExpandUrl(null));
            var rich = new FloatingDashboard { UrlEditorType = UrlTextEditorType.Rich, UrlPlaceholderText = "https://bi.local/%PROPERTY_0%" };
            Assert.Equal("https://bi.local/Plant 4", rich.ExpandUrl(obj));
            Assert.Equal("", new FloatingDashboard().ExpandUrl(obj));
        }

    }
}
