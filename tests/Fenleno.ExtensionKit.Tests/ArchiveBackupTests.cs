// Archiving (042) zip actions and Insights (045) configuration backup to named value storage.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.Archiving.Actions;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using Fenleno.ExtensionKit.Modules.Insights;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;
using Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters;
using Xunit;

namespace Fenleno.ExtensionKit.Tests;

public class ArchiveBackupTests
{
    static DirectoryInfo Files(out DirectoryInfo work)
    {
        work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "abt-" + Guid.NewGuid().ToString("N")));
        var src = work.CreateSubdirectory("src");
        File.WriteAllText(Path.Combine(src.FullName, "a.txt"), "hello archive");
        File.WriteAllBytes(Path.Combine(src.FullName, "b.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i % 251)).ToArray());
        return src;
    }

    [Fact]
    public void Zip_CompressesFilesAndUnzipsThemBack()
    {
        var src = Files(out var work);
        var zip = new ZipArchivingAction(false);
        var archive = zip.CompressFiles(src, new FileInfo(Path.Combine(work.FullName, "backup." + zip.Extension)));
        using (var z = ZipFile.OpenRead(archive.FullName))
            Assert.Equal(new[] { "a.txt", "b.bin" }, z.Entries.Select(e => e.Name).Where(n => n != "").OrderBy(n => n));
        var back = zip.UnCompressFile(archive, work.CreateSubdirectory("out"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(src.FullName, "b.bin")),
            File.ReadAllBytes(back.GetFiles("b.bin", SearchOption.AllDirectories).Single().FullName));
    }

    [Fact]
    public void Zip_PasswordProtected_WrongPasswordFails()
    {
        var src = Files(out var work);
        var archive = new ZipArchivingAction(true, "s3cret", ZipEncryptionType.AES256)
            .CompressFiles(src, new FileInfo(Path.Combine(work.FullName, "secret.zip")));
        var ok = new ZipArchivingAction(true, "s3cret", ZipEncryptionType.AES256).UnCompressFile(archive, work.CreateSubdirectory("ok"));
        Assert.Equal("hello archive", File.ReadAllText(ok.GetFiles("a.txt", SearchOption.AllDirectories).Single().FullName));
        Assert.ThrowsAny<Exception>(() =>
            new ZipArchivingAction(true, "wrong", ZipEncryptionType.AES256).UnCompressFile(archive, work.CreateSubdirectory("bad")));
    }

    const string Ns = "Fenleno.ExtensionKit.VAF.VaultApplication.Insights";

    static string[] Keys(Vault vault) =>
        vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFSystemNamedValueStore, Ns).Names.Cast<string>().ToArray();

    [Fact]
    public void NvsBackup_SavesConfigurationAndMetadata_CleanupDropsExpiredPairs()
    {
        var vault = new Vault();
        var user = InsightsHelpers.GetUserInfo(vault, 1);
        var old = new ConfigurationMetadata(user, Guid.Parse(vault.GetGUID()), DateTime.UtcNow.AddDays(-40));
        var fresh = new ConfigurationMetadata(user, Guid.Parse(vault.GetGUID()), DateTime.UtcNow);
        var exporter = new NvsBackupExporter(new NvsSettings { BackupFileRetention = 30 }, vault);
        exporter.Save(old, "{\"Archiving\":{\"Enabled\":false}}");
        exporter.Save(fresh, "{\"Archiving\":{\"Enabled\":true}}");
        Assert.Equal(4, Keys(vault).Length);
        var stored = vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFSystemNamedValueStore, Ns);
        Assert.Contains(Keys(vault), k => k.StartsWith("configuration_") && ((string)stored[k]).Contains("\"Enabled\":true"));

        new NvsBackupExporter(new NvsSettings { BackupFileRetention = 0 }, vault).Cleanup();
        Assert.Equal(4, Keys(vault).Length);

        exporter.Cleanup();
        var left = Keys(vault);
        Assert.Equal(2, left.Length);
        Assert.All(left, k => Assert.Contains(fresh.ExportGuid.ToString(), k, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void NvsBackup_WithoutVault_SavesNothingAndDoesNotThrow()
    {
        var user = InsightsHelpers.GetUserInfo(new Vault(), 1);
        new NvsBackupExporter(null, null).Save(new ConfigurationMetadata(user, Guid.NewGuid(), DateTime.UtcNow), "{}");
        new NvsBackupExporter(null, null).Cleanup();
    }
}
