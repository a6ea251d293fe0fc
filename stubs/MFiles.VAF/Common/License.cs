// Stand-in for the MFiles.VAF licence types (IApplicationLicense, LicenseManagerBase<T>).
// The stand-in ALWAYS refuses: there is no key, no content is ever decoded, the status is never valid.
using System;
using MFilesAPI;

namespace MFiles.VAF
{
    public interface IApplicationLicense
    {
        MFApplicationLicenseStatus LicenseStatus { get; }
        bool HasContent { get; }
        T Content<T>() where T : class;
        void Evaluate(Vault vault, bool updateIfNeeded = true);
        /// <summary>The licence text handed in by the host (kept, never decoded).</summary>
        string LicenseText { get; set; }
    }

    /// <summary>The licence manager. It never accepts any licence: status stays "not installed" or "invalid".</summary>
    public partial class LicenseManagerBase<TContent> : IApplicationLicense where TContent : class
    {
        public LicenseManagerBase() { }
        public LicenseManagerBase(MFiles.Crypto.LicenseDecoder decoder) { Decoder = decoder; }
        public MFiles.Crypto.LicenseDecoder Decoder { get; }
        public string LicenseText { get; set; }
        public MFApplicationLicenseStatus LicenseStatus { get; private set; } = MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled;
        public bool HasContent => false;
        public T Content<T>() where T : class => null;
        public void Evaluate(Vault vault, bool updateIfNeeded = true)
        {
            // No licence is ever accepted here.
            LicenseStatus = string.IsNullOrEmpty(LicenseText)
                ? MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled
                : MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid;
        }
    }
}

namespace MFiles.Crypto
{
    /// <summary>Stand-in for the licence decoder: holds the keys it is given and decodes nothing.</summary>
    public partial class LicenseDecoder
    {
        public enum EncMode { PublicDecOnly, PrivateEncDec }
        public LicenseDecoder(EncMode mode) { Mode = mode; }
        public EncMode Mode { get; }
        public string MainKey { get; set; }
        public string AltKey { get; set; }
        /// <summary>Always refuses.</summary>
        public string Decode(string licence) => throw new InvalidOperationException("The licence cannot be verified: licence checking always refuses in this build.");
    }
}
