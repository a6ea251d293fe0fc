// Stand-in for Aspose.Pdf.Forms signature types (Signature, PKCS7, SignatureCustomAppearance).
// PKCS7 holds a PKCS#12 certificate (with its private key) loaded with .NET's X509Certificate2;
// PdfFileSignature signs with it through PDFsharp.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Aspose.Pdf.Forms
{
    public abstract partial class Signature
    {
        public string Reason { get; set; }
        public string ContactInfo { get; set; }
        public string Location { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;
        public bool ShowProperties { get; set; } = true;
        public SignatureCustomAppearance CustomAppearance { get; set; }

        internal abstract X509Certificate2 LoadCertificate();
    }

    /// <summary>A detached PKCS#7 signature made with the given PKCS#12 (.pfx) certificate.</summary>
    public sealed partial class PKCS7 : Signature
    {
        private readonly byte[] _pfx;
        private readonly string _password;

        public PKCS7(Stream pfx, string password)
        {
            if (pfx == null) throw new ArgumentNullException(nameof(pfx));
            if (pfx.CanSeek) pfx.Position = 0;
            var ms = new MemoryStream();
            pfx.CopyTo(ms);
            if (pfx.CanSeek) pfx.Position = 0;
            _pfx = ms.ToArray();
            _password = password;
            // Loading now makes a wrong password or a bad file fail here, as the callers expect.
            LoadCertificate();
        }

        public PKCS7(string pfxFile, string password) : this(File.OpenRead(pfxFile), password) { }

        internal override X509Certificate2 LoadCertificate()
        {
            var cert = new X509Certificate2(_pfx, _password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
            if (!cert.HasPrivateKey) throw new InvalidOperationException("The certificate has no private key.");
            return cert;
        }
    }

    public sealed partial class SignatureCustomAppearance
    {
        public string DateSignedAtLabel { get; set; } = "Date:";
        public string DateTimeFormat { get; set; } = "yyyy.MM.dd HH:mm:ss";
        public string DateTimeLocalFormat { get; set; }
        public string DigitalSignedLabel { get; set; } = "Digitally signed by";
        public string FontFamilyName { get; set; } = "Arial";
        public double FontSize { get; set; } = 10;
        public bool ShowContactInfo { get; set; } = true;
        public string ContactInfoLabel { get; set; } = "Contact:";
        public bool ShowLocation { get; set; } = true;
        public string LocationLabel { get; set; } = "Location:";
        public bool ShowReason { get; set; } = true;
        public string ReasonLabel { get; set; } = "Reason:";
    }
}
