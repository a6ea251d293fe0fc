// Stand-in for Aspose.Zip (Aspose's archive library), namespace Aspose.Zip.Saving: the entry settings
// and encryption settings the parts pass when creating zip and 7z archives. Settings only; the work is
// done in Archive.cs / SevenZipArchive.cs.
namespace Aspose.Zip.Saving
{
    /// <summary>Compression of new entries; null means the default (Deflate for zip).</summary>
    public abstract partial class CompressionSettings
    {
    }

    /// <summary>Encryption methods for zip entries.</summary>
    public enum EncryptionMethod
    {
        Traditional,
        AES128,
        AES192,
        AES256,
    }

    /// <summary>Encryption of new zip entries.</summary>
    public abstract partial class EncryptionSettings
    {
        protected EncryptionSettings(string password, EncryptionMethod method)
        {
            Password = password;
            Method = method;
        }

        public string Password { get; }
        public EncryptionMethod Method { get; }
    }

    /// <summary>Traditional PKWARE (ZipCrypto) encryption.</summary>
    public partial class TraditionalEncryptionSettings : EncryptionSettings
    {
        public TraditionalEncryptionSettings(string password) : base(password, EncryptionMethod.Traditional) { }
    }

    /// <summary>WinZip AES encryption (spelling as the callers use it).</summary>
    public partial class AesEcryptionSettings : EncryptionSettings
    {
        public AesEcryptionSettings(string password, EncryptionMethod method) : base(password, method) { }
    }

    /// <summary>Settings applied to every entry added to a zip <see cref="Archive"/>.</summary>
    public partial class ArchiveEntrySettings
    {
        public ArchiveEntrySettings(CompressionSettings compressionSettings = null, EncryptionSettings encryptionSettings = null)
        {
            CompressionSettings = compressionSettings;
            EncryptionSettings = encryptionSettings;
        }

        public CompressionSettings CompressionSettings { get; }
        public EncryptionSettings EncryptionSettings { get; }
    }

    /// <summary>Encryption of new 7z entries.</summary>
    public abstract partial class SevenZipEncryptionSettings
    {
        protected SevenZipEncryptionSettings(string password) { Password = password; }
        public string Password { get; }
    }

    /// <summary>AES-256 encryption of 7z entries.</summary>
    public partial class SevenZipAESEncryptionSettings : SevenZipEncryptionSettings
    {
        public SevenZipAESEncryptionSettings(string password) : base(password) { }
    }

    /// <summary>Settings applied to every entry added to a 7z archive.</summary>
    public partial class SevenZipEntrySettings
    {
        public SevenZipEntrySettings(CompressionSettings compressionSettings = null, SevenZipEncryptionSettings encryptionSettings = null)
        {
            CompressionSettings = compressionSettings;
            EncryptionSettings = encryptionSettings;
        }

        public CompressionSettings CompressionSettings { get; }
        public SevenZipEncryptionSettings EncryptionSettings { get; }
    }
}
