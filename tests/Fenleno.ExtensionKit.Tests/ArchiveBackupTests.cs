// Archiving (Fenleno.ExtensionKit.Modules.Archiving) zip actions and Insights (Fenleno.ExtensionKit.Modules.Insights) configuration backup to named value storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.Archiving;
using Fenleno.ExtensionKit.Modules.Archiving.Actions;
using Fenleno.ExtensionKit.Modules.Archiving.Config;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using Fenleno.ExtensionKit.Modules.Insights;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;
using Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters;
using Xunit;

namespace Fenleno.ExtensionKit.Tests;

/// <summary>
/// Exercises three features against temp directories and in-memory vaults: zip round trips through
/// ZipArchivingAction with and without a password, NvsBackupExporter writing and expiring backups
/// in the system named-value store under Ns, and Decompress archiving rules run by calling
/// ArchivingModule.CommitRule directly. Files gives the zip tests a fresh source folder. For the
/// decompress tests, Zip builds archive bytes, VaultObject stores them on a checked-in object,
/// Unpack commits a one-rule configuration against that object, and Titled finds what the rule
/// produced. Each test creates its own vault or temp directory.
/// </summary>
public class ArchiveBackupTests
{
    /// <summary>
    /// Creates a uniquely named work folder (a GUID in N format, 32 hex digits without dashes) with
    /// a src folder inside it; work is handed out so archives and extraction folders sit beside
    /// src, and src holds only the two test files.
    /// </summary>
    static DirectoryInfo Files(out DirectoryInfo work)
    {
        work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "abt-" + Guid.NewGuid().ToString("N")));
        var src = work.CreateSubdirectory("src");
        File.WriteAllText(Path.Combine(src.FullName, "a.txt"), "hello archive");
        // 5000 bytes cycling through 0 to 250 (i % 251, so index 251 is 0 again and index 300 is
        // 49), giving non-text content whose byte-for-byte round trip the first test checks.
        File.WriteAllBytes(Path.Combine(src.FullName, "b.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i % 251)).ToArray());
        return src;
    }

    [Fact]
    public void Zip_CompressesFilesAndUnzipsThemBack()
    {
        var src = Files(out var work);
        // Built with false and no password, unlike the password-protected actions in the next
        // test; Extension supplies the extension used in the archive's file name.
        var zip = new ZipArchivingAction(false);
        var archive = zip.CompressFiles(src, new FileInfo(Path.Combine(work.FullName, "backup." + zip.Extension)));
        // Directory entries have an empty Name, so they are filtered out; sorting makes the
        // comparison independent of the order of entries in the archive.
        using (var z = ZipFile.OpenRead(archive.FullName))
            Assert.Equal(new[] { "a.txt", "b.bin" }, z.Entries.Select(e => e.Name).Where(n => n != "").OrderBy(n => n));
        var back = zip.UnCompressFile(archive, work.CreateSubdirectory("out"));
        // AllDirectories finds b.bin even if it is unpacked under a subfolder of out, and Single
        // also asserts that exactly one copy came out.
        Assert.Equal(File.ReadAllBytes(Path.Combine(src.FullName, "b.bin")),
            File.ReadAllBytes(back.GetFiles("b.bin", SearchOption.AllDirectories).Single().FullName));
    }

    [Fact]
    public void Zip_PasswordProtected_WrongPasswordFails()
    {
        var src = Files(out var work);
        // Encrypts with AES256 under one password; a second action with the same password and type
        // must unpack it, and a third with a different password must fail.
        var archive = new ZipArchivingAction(true, "s3cret", ZipEncryptionType.AES256)
            .CompressFiles(src, new FileInfo(Path.Combine(work.FullName, "secret.zip")));
        var ok = new ZipArchivingAction(true, "s3cret", ZipEncryptionType.AES256).UnCompressFile(archive, work.CreateSubdirectory("ok"));
        Assert.Equal("hello archive", File.ReadAllText(ok.GetFiles("a.txt", SearchOption.AllDirectories).Single().FullName));
        // ThrowsAny accepts any exception type, so the test pins only that a wrong password fails,
        // not which exception it raises.
        Assert.ThrowsAny<Exception>(() =>
            new ZipArchivingAction(true, "wrong", ZipEncryptionType.AES256).UnCompressFile(archive, work.CreateSubdirectory("bad")));
    }

    /// <summary>
    /// Named-value namespace that Keys reads from the system store; the test expects the exporter
    /// to write its pairs here.
    /// </summary>
    const string Ns = "Fenleno.ExtensionKit.VAF.VaultApplication.Insights";

    static string[] Keys(Vault vault) =>
        vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFSystemNamedValueStore, Ns).Names.Cast<string>().ToArray();

    [Fact]
    public void NvsBackup_SavesConfigurationAndMetadata_CleanupDropsExpiredPairs()
    {
        var vault = new Vault();
        var user = InsightsHelpers.GetUserInfo(vault, 1);
        // Backdated 40 days, past the 30-day retention given to exporter, while fresh is dated
        // now; both carry the vault's GUID.
        var old = new ConfigurationMetadata(user, Guid.Parse(vault.GetGUID()), DateTime.UtcNow.AddDays(-40));
        var fresh = new ConfigurationMetadata(user, Guid.Parse(vault.GetGUID()), DateTime.UtcNow);
        var exporter = new NvsBackupExporter(new NvsSettings { BackupFileRetention = 30 }, vault);
        exporter.Save(old, "{\"Archiving\":{\"Enabled\":false}}");
        exporter.Save(fresh, "{\"Archiving\":{\"Enabled\":true}}");
        // Two saves give four names, so each Save writes two pairs: a configuration_ entry and one
        // for its metadata.
        Assert.Equal(4, Keys(vault).Length);
        var stored = vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFSystemNamedValueStore, Ns);
        // At least one configuration_ value must hold the second save's JSON, with Enabled set to
        // true.
        Assert.Contains(Keys(vault), k => k.StartsWith("configuration_") && ((string)stored[k]).Contains("\"Enabled\":true"));

        // A retention of 0 removes nothing, not even the 40-day-old backup, so zero means no
        // expiry here.
        new NvsBackupExporter(new NvsSettings { BackupFileRetention = 0 }, vault).Cleanup();
        Assert.Equal(4, Keys(vault).Length);

        // With 30 days the 40-day-old pair expires (40 > 30) and the pair saved now stays; every
        // remaining name contains fresh's ExportGuid, compared ignoring case.
        exporter.Cleanup();
        var left = Keys(vault);
        Assert.Equal(2, left.Length);
        Assert.All(left, k => Assert.Contains(fresh.ExportGuid.ToString(), k, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void NvsBackup_WithoutVault_SavesNothingAndDoesNotThrow()
    {
        var user = InsightsHelpers.GetUserInfo(new Vault(), 1);
        // Null settings and a null vault: Save and Cleanup must return without throwing; there is
        // no assertion, so finishing is the pass.
        new NvsBackupExporter(null, null).Save(new ConfigurationMetadata(user, Guid.NewGuid(), DateTime.UtcNow), "{}");
        new NvsBackupExporter(null, null).Cleanup();
    }

    /// <summary>
    /// Creates and checks in an object of type 0 with built-in Class (100) set to class 0 and Name
    /// or Title (0) set to title, writing each file to a fresh temp folder before attaching it.
    /// </summary>
    static ObjVerEx VaultObject(Vault vault, string title, params (string Name, byte[] Content)[] files)
    {
        var props = new PropertyValues();
        foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, title) })
        {
            var p = new PropertyValue { PropertyDef = pd };
            p.TypedValue.SetValue(type, value);
            props.Add(-1, p);
        }
        var sources = new SourceObjectFiles();
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "abt-" + Guid.NewGuid().ToString("N"))).FullName;
        foreach (var (name, content) in files)
        {
            File.WriteAllBytes(Path.Combine(dir, name), content);
            // The name is split for AddFile: "in.zip" gives title "in" and extension "zip", with
            // the dot trimmed.
            sources.AddFile(Path.GetFileNameWithoutExtension(name), Path.GetExtension(name).TrimStart('.'), Path.Combine(dir, name));
        }
        // false asks for a multi-file object and the final true checks it in at creation.
        return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, sources, false, true));
    }

    /// <summary>
    /// Builds zip bytes in memory, each entry holding its own name as text, so entry one.txt
    /// contains "one.txt".
    /// </summary>
    static byte[] Zip(params string[] names)
    {
        var zip = new MemoryStream();
        // leaveOpen is true and ToArray comes after the using block, because the archive writes
        // its central directory only when disposed; reading the stream earlier would give an
        // incomplete zip.
        using (var z = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var name in names)
                using (var w = new StreamWriter(z.CreateEntry(name).Open())) w.Write(name);
        return zip.ToArray();
    }

    // Unpacks the trigger object's zip into one new object of the given title.
    static void Unpack(Vault vault, ObjVerEx trigger, string title, bool singleFile, DuplicateBehavior duplicates)
    {
        // One Decompress rule: take *.zip files from the trigger object and unpack them into one
        // new vault object of type 0 and class 0 named title; DuplicateObjectBehavior comes from
        // the caller, while ReplaceBehaviour is fixed at Overwrite.
        var rule = new ArchivingRule
        {
            Name = "Unpack", Enabled = true, Type = ArchivingActionType.Decompress,
            DecompressActionConfig = new DecompressActionConfig
            {
                Format = DecompressFormat.Zip,
                Source = new ArchiveActionSource { Type = FileLocationType.Vault,
                    VaultSource = new ArchiveActionVaultSource { Type = VaultSourceType.TriggerSource, FilenameWildcardsConfig = new EkPlaceholderText[] { "*.zip" } } },
                Destination = new DecompressActionDestination { Mode = FileLocationType.Vault, ReplaceBehaviour = DuplicateBehavior.Overwrite,
                    VaultDestination = new DecompressActionVaultDestination { Type = VaultDestinationType.NewObject, ObjectTitle = title, DuplicateObjectBehavior = duplicates,
                        NewObjectSettings = new ArchiveActionNewObjectSettings { ObjectType = new MFIdentifier(0), ObjectClass = new MFIdentifier(0), SingleFile = singleFile } } }
            }
        };
        // The configuration's single enabled group holds the rule, and CommitRule runs it by the
        // name "Unpack"; the trigger is written as (type-id-version), so object type 0, ID 3,
        // version 1 gives "(0-3-1)".
        new ArchivingModule(null, new Fenleno.ExtensionKit.Modules.Archiving.Config.Configuration
        {
            Enabled = true,
            RuleGroups = new List<ArchivingRuleGroup> { new ArchivingRuleGroup { Name = "G", Enabled = true, Rules = new List<ArchivingRule> { rule } } }
        }, new EnvironmentsConfiguration(), "ArchiveBackupTests", vault, null).CommitRule(vault, $"({trigger.ObjVer.Type}-{trigger.ObjVer.ID}-{trigger.ObjVer.Version})", null, "Unpack",
            Fenleno.ExtensionKit.Common.ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
    }

    static List<ObjVerEx> Titled(Vault vault, string title)
    {
        // Deleted objects are excluded, then titles are matched in memory; a list lets callers
        // assert exactly one match.
        var search = new MFSearchBuilder(vault);
        search.Deleted(false);
        return search.FindEx().Where(o => o.Title == title).ToList();
    }

    [Fact]
    public void Decompress_ToOneNewObject_AnExistingObjectOfThatTitleIsUpdatedNotDuplicated()
    {
        var vault = new Vault("Unpack duplicate vault", "{0F0F0F0F-0000-0000-0000-000000004203}");
        // Parcel carries a two-file zip, and a Bundle object already exists before the rule runs,
        // so the new object's title collides with it.
        var parcel = VaultObject(vault, "Parcel", ("in.zip", Zip("one.txt", "two.txt")));
        VaultObject(vault, "Bundle");
        Unpack(vault, parcel, "Bundle", false, DuplicateBehavior.Overwrite);

        // With Overwrite the existing Bundle receives the unpacked files instead of a second
        // Bundle being created; the file titles drop the .txt extension.
        var bundle = Assert.Single(Titled(vault, "Bundle"));
        Assert.Equal(new[] { "one", "two" }, bundle.Info.Files.Cast<ObjectFile>().Select(f => f.Title).OrderBy(t => t).ToArray());
    }

    [Fact]
    public void Decompress_ToOneNewSingleFileObject_IsSingleFileOnlyWhenTheArchiveHoldsOneFile()
    {
        var vault = new Vault("Unpack single-file vault", "{0F0F0F0F-0000-0000-0000-000000004204}");
        // SingleFile is requested both times; the titles Pair and Solo are new, so Skip never
        // comes into play.
        Unpack(vault, VaultObject(vault, "Parcel 1", ("in.zip", Zip("one.txt", "two.txt"))), "Pair", true, DuplicateBehavior.Skip);
        Unpack(vault, VaultObject(vault, "Parcel 2", ("in.zip", Zip("one.txt"))), "Solo", true, DuplicateBehavior.Skip);

        var pair = Assert.Single(Titled(vault, "Pair"));
        // The two-entry archive still gives a multi-file object (2 files, not single-file), while
        // the one-entry archive gives a single-file object.
        Assert.Equal((2, false), (pair.Info.Files.Count, pair.Info.SingleFile));
        var solo = Assert.Single(Titled(vault, "Solo"));
        Assert.Equal((1, true), (solo.Info.Files.Count, solo.Info.SingleFile));
    }
}
