// Stand-in for Aspose.Words' password encryption of .docx (OoxmlSaveOptions.Password, LoadOptions.Password):
// ECMA-376 "agile" encryption (AES-256-CBC, SHA-512) written/read in an OLE compound file via OpenMcdf.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using OpenMcdf;

namespace Aspose.Words
{
    internal static partial class OoxmlCrypto
    {
        private static readonly byte[] BlkVerifierInput = { 0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79 };
        private static readonly byte[] BlkVerifierHash = { 0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e };
        private static readonly byte[] BlkKey = { 0x2B, 0x0c, 0x67, 0x8f, 0x8d, 0x98, 0xc0, 0xf7 };
        private static readonly byte[] BlkHmacKey = { 0x72, 0xbc, 0x8e, 0x20, 0x17, 0x9e, 0xab, 0x93 };
        private static readonly byte[] BlkHmacValue = { 0xa0, 0x67, 0x7f, 0x02, 0xb2, 0x2c, 0x84, 0x33 };
        private const int SpinCount = 100000, KeyBytes = 32, Block = 16, Segment = 4096;
        private const string NsEnc = "http://schemas.microsoft.com/office/2006/encryption";
        private const string NsPwd = "http://schemas.microsoft.com/office/2006/keyEncryptor/password";

        private static byte[] Sha(params byte[][] parts) { using (var h = SHA512.Create()) return h.ComputeHash(parts.SelectMany(p => p).ToArray()); }
        private static byte[] Fit(byte[] b, int len, byte pad) { var r = Enumerable.Repeat(pad, len).ToArray(); Array.Copy(b, r, Math.Min(len, b.Length)); return r; }
        private static byte[] Aes(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using (var a = System.Security.Cryptography.Aes.Create())
            {
                a.Mode = CipherMode.CBC; a.Padding = PaddingMode.None; a.Key = key; a.IV = Fit(iv, Block, 0x36);
                var padded = data.Length % Block == 0 ? data : Fit(data, (data.Length / Block + 1) * Block, 0);
                using (var t = encrypt ? a.CreateEncryptor() : a.CreateDecryptor()) return t.TransformFinalBlock(padded, 0, padded.Length);
            }
        }
        private static byte[] PasswordHash(string password, byte[] salt)
        {
            var h = Sha(salt, Encoding.Unicode.GetBytes(password ?? ""));
            using (var sha = SHA512.Create())
                for (int i = 0; i < SpinCount; i++) h = sha.ComputeHash(BitConverter.GetBytes(i).Concat(h).ToArray());
            return h;
        }
        private static byte[] DerivedKey(byte[] pwHash, byte[] block) => Fit(Sha(pwHash, block), KeyBytes, 0x36);

        public static bool IsCompoundFile(byte[] b) => b.Length >= 8 && b[0] == 0xD0 && b[1] == 0xCF && b[2] == 0x11 && b[3] == 0xE0;

        public static void Encrypt(byte[] package, string password, Stream output)
        {
            var rng = RandomNumberGenerator.Create();
            byte[] R(int n) { var x = new byte[n]; rng.GetBytes(x); return x; }
            byte[] keySalt = R(16), pwSalt = R(16), secret = R(KeyBytes), verifier = R(16), hmacKey = R(64);
            // Package: 8-byte size, then 4096-byte segments each with IV = H(keySalt + segment index).
            var enc = new MemoryStream();
            enc.Write(BitConverter.GetBytes((long)package.Length), 0, 8);
            for (int i = 0, off = 0; off < package.Length; i++, off += Segment)
            {
                var chunk = package.Skip(off).Take(Segment).ToArray();
                var c = Aes(true, secret, Sha(keySalt, BitConverter.GetBytes(i)), chunk);
                enc.Write(c, 0, c.Length);
            }
            var encPackage = enc.ToArray();
            byte[] hmacValue; using (var hm = new HMACSHA512(hmacKey)) hmacValue = hm.ComputeHash(encPackage);
            var pwHash = PasswordHash(password, pwSalt);
            XNamespace e = NsEnc, p = NsPwd;
            var xml = new XElement(e + "encryption", new XAttribute(XNamespace.Xmlns + "p", NsPwd),
                new XElement(e + "keyData", new XAttribute("saltSize", 16), new XAttribute("blockSize", 16), new XAttribute("keyBits", 256), new XAttribute("hashSize", 64),
                    new XAttribute("cipherAlgorithm", "AES"), new XAttribute("cipherChaining", "ChainingModeCBC"), new XAttribute("hashAlgorithm", "SHA512"), new XAttribute("saltValue", Convert.ToBase64String(keySalt))),
                new XElement(e + "dataIntegrity",
                    new XAttribute("encryptedHmacKey", Convert.ToBase64String(Aes(true, secret, Sha(keySalt, BlkHmacKey), hmacKey))),
                    new XAttribute("encryptedHmacValue", Convert.ToBase64String(Aes(true, secret, Sha(keySalt, BlkHmacValue), hmacValue)))),
                new XElement(e + "keyEncryptors", new XElement(e + "keyEncryptor", new XAttribute("uri", NsPwd),
                    new XElement(p + "encryptedKey", new XAttribute("spinCount", SpinCount), new XAttribute("saltSize", 16), new XAttribute("blockSize", 16), new XAttribute("keyBits", 256), new XAttribute("hashSize", 64),
                        new XAttribute("cipherAlgorithm", "AES"), new XAttribute("cipherChaining", "ChainingModeCBC"), new XAttribute("hashAlgorithm", "SHA512"), new XAttribute("saltValue", Convert.ToBase64String(pwSalt)),
                        new XAttribute("encryptedVerifierHashInput", Convert.ToBase64String(Aes(true, DerivedKey(pwHash, BlkVerifierInput), pwSalt, verifier))),
                        new XAttribute("encryptedVerifierHashValue", Convert.ToBase64String(Aes(true, DerivedKey(pwHash, BlkVerifierHash), pwSalt, Sha(verifier)))),
                        new XAttribute("encryptedKeyValue", Convert.ToBase64String(Aes(true, DerivedKey(pwHash, BlkKey), pwSalt, secret)))))));
            var info = new MemoryStream();
            info.Write(new byte[] { 4, 0, 4, 0, 0x40, 0, 0, 0 }, 0, 8);
            var xmlBytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n" + xml.ToString(SaveOptions.DisableFormatting));
            info.Write(xmlBytes, 0, xmlBytes.Length);

            var ms = new MemoryStream();
            using (var root = RootStorage.Create(ms, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
            {
                using (var s = root.CreateStream("EncryptionInfo")) { var b = info.ToArray(); s.Write(b, 0, b.Length); }
                using (var s = root.CreateStream("EncryptedPackage")) s.Write(encPackage, 0, encPackage.Length);
                WriteDataSpaces(root);
            }
            ms.Position = 0; ms.CopyTo(output);
        }

        // MS-OFFCRYPTO data space definitions that name the encryption transform of EncryptedPackage.
        private static byte[] LpStr(string v)
        {
            var b = Encoding.Unicode.GetBytes(v); var r = BitConverter.GetBytes(b.Length).Concat(b).ToList();
            while (r.Count % 4 != 0) r.Add(0);
            return r.ToArray();
        }
        private static byte[] Cat(params byte[][] parts) => parts.SelectMany(x => x).ToArray();
        private static byte[] U32(int v) => BitConverter.GetBytes(v);
        private static void Put(Storage st, string name, byte[] data) { using (var s = st.CreateStream(name)) s.Write(data, 0, data.Length); }
        private static void WriteDataSpaces(RootStorage root)
        {
            var ds = root.CreateStorage("\u0006DataSpaces");
            var ver1 = Cat(BitConverter.GetBytes((short)1), BitConverter.GetBytes((short)0));
            Put(ds, "Version", Cat(LpStr("Microsoft.Container.DataSpaces"), ver1, ver1, ver1));
            var entry = Cat(U32(1), U32(0), LpStr("EncryptedPackage"), LpStr("StrongEncryptionDataSpace"));
            Put(ds, "DataSpaceMap", Cat(U32(8), U32(1), U32(entry.Length + 4), entry));
            var info = ds.CreateStorage("DataSpaceInfo");
            Put(info, "StrongEncryptionDataSpace", Cat(U32(8), U32(1), LpStr("StrongEncryptionTransform")));
            var ti = ds.CreateStorage("TransformInfo").CreateStorage("StrongEncryptionTransform");
            var id = LpStr("{FF9A3F03-56EF-4613-BDD5-5A41C1D07246}");
            var header = Cat(U32(1), id, LpStr("Microsoft.Container.EncryptionTransform"), ver1, ver1, ver1);
            Put(ti, "\u0006Primary", Cat(U32(8 + id.Length), header.Skip(0).ToArray(), U32(0), U32(0), U32(0), U32(4)));
        }

        /// <summary>Decrypts an agile-encrypted package; throws IncorrectPasswordException on a wrong password.</summary>
        public static byte[] Decrypt(byte[] file, string password)
        {
            byte[] info, encPackage;
            using (var root = RootStorage.Open(new MemoryStream(file)))
            {
                // Without both streams the file is rejected, so an encrypted binary .doc fails
                // here, whereas Aspose.Words itself opens password-protected .doc files.
                if (!root.TryOpenStream("EncryptionInfo", out var si) || !root.TryOpenStream("EncryptedPackage", out var sp))
                    throw new UnsupportedFileFormatException("Binary Word (.doc) documents are not supported by this stand-in; only .docx.");
                using (si) { var m = new MemoryStream(); si.CopyTo(m); info = m.ToArray(); }
                using (sp) { var m = new MemoryStream(); sp.CopyTo(m); encPackage = m.ToArray(); }
            }
            if (info.Length < 8 || info[0] != 4 || info[2] != 4)
                throw new UnsupportedFileFormatException("Only agile (Office 2010 and later) encryption is supported by this stand-in.");
            var x = XDocument.Parse(Encoding.UTF8.GetString(info, 8, info.Length - 8)).Root;
            XNamespace e = NsEnc, p = NsPwd;
            var kd = x.Element(e + "keyData");
            var ek = x.Descendants(p + "encryptedKey").FirstOrDefault() ?? throw new UnsupportedFileFormatException("Only password encryption is supported.");
            if ((string)kd.Attribute("hashAlgorithm") != "SHA512" || (string)ek.Attribute("hashAlgorithm") != "SHA512" || (int)kd.Attribute("keyBits") != 256)
                throw new UnsupportedFileFormatException("Only AES-256/SHA-512 agile encryption is supported by this stand-in.");
            byte[] B(XElement el, string a) => Convert.FromBase64String((string)el.Attribute(a));
            var pwSalt = B(ek, "saltValue");
            int spin = (int)ek.Attribute("spinCount");
            var h = Sha(pwSalt, Encoding.Unicode.GetBytes(password ?? ""));
            using (var sha = SHA512.Create()) for (int i = 0; i < spin; i++) h = sha.ComputeHash(BitConverter.GetBytes(i).Concat(h).ToArray());
            var verifier = Aes(false, DerivedKey(h, BlkVerifierInput), pwSalt, B(ek, "encryptedVerifierHashInput")).Take(16).ToArray();
            var vHash = Aes(false, DerivedKey(h, BlkVerifierHash), pwSalt, B(ek, "encryptedVerifierHashValue")).Take(64).ToArray();
            if (!Sha(verifier).SequenceEqual(vHash)) throw new IncorrectPasswordException("The password is incorrect.");
            var secret = Aes(false, DerivedKey(h, BlkKey), pwSalt, B(ek, "encryptedKeyValue")).Take(KeyBytes).ToArray();
            var keySalt = B(kd, "saltValue");
            long size = BitConverter.ToInt64(encPackage, 0);
            var outp = new MemoryStream();
            for (int i = 0, off = 8; off < encPackage.Length; i++, off += Segment)
            {
                var chunk = encPackage.Skip(off).Take(Segment).ToArray();
                if (chunk.Length % Block != 0) chunk = Fit(chunk, (chunk.Length / Block) * Block, 0);
                var d = Aes(false, secret, Sha(keySalt, BitConverter.GetBytes(i)), chunk);
                outp.Write(d, 0, d.Length);
            }
            return outp.ToArray().Take((int)size).ToArray();
        }
    }
}
