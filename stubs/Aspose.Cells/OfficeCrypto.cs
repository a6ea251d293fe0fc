// Stand-in for Aspose.Cells (Aspose's spreadsheet library): password encryption of workbooks
// (WorkbookSettings.Password on save, LoadOptions.Password on load). It follows the published
// MS-OFFCRYPTO "Agile Encryption" format: AES-256-CBC, SHA-512, 100000 spins, the package in an OLE
// compound file (served OpenMcdf) with the EncryptionInfo, EncryptedPackage and \x06DataSpaces entries.
// Only agile encryption is read; older "standard" (AES-128/RC4) encrypted files throw NotSupportedException.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using OpenMcdf;

namespace Aspose.Cells
{
    internal static partial class OfficeCrypto
    {
        const int SpinCount = 100000, KeyBits = 256, BlockSize = 16, SaltSize = 16, HashSize = 64, SegmentLength = 4096;
        static readonly XNamespace Enc = "http://schemas.microsoft.com/office/2006/encryption";
        static readonly XNamespace Pwd = "http://schemas.microsoft.com/office/2006/keyEncryptor/password";
        static readonly byte[] BlockVerifierInput = { 0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79 };
        static readonly byte[] BlockVerifierValue = { 0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e };
        static readonly byte[] BlockKeyValue = { 0x14, 0x6e, 0x0b, 0xe7, 0xab, 0xac, 0xd0, 0xd6 };
        static readonly byte[] BlockHmacKey = { 0x72, 0xbc, 0x8e, 0x20, 0x17, 0x9e, 0xab, 0x93 };
        static readonly byte[] BlockHmacValue = { 0xa0, 0x67, 0x7f, 0x02, 0xb2, 0x2c, 0x84, 0x33 };

        public static bool IsCompoundFile(byte[] data)
            => data.Length >= 8 && data[0] == 0xD0 && data[1] == 0xCF && data[2] == 0x11 && data[3] == 0xE0;

        static byte[] Random(int n) { var b = new byte[n]; using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b); return b; }
        static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
        static byte[] Sha512(byte[] data) { using (var h = SHA512.Create()) return h.ComputeHash(data); }

        static byte[] Fit(byte[] data, int length, byte pad)
        {
            var r = Enumerable.Repeat(pad, length).ToArray();
            Array.Copy(data, r, Math.Min(length, data.Length));
            return r;
        }

        static byte[] PadToBlock(byte[] data) => data.Length % BlockSize == 0 ? data : Fit(data, (data.Length / BlockSize + 1) * BlockSize, 0);

        static byte[] Aes(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = iv;
                using (var t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    var input = PadToBlock(data);
                    return t.TransformFinalBlock(input, 0, input.Length);
                }
            }
        }

        static byte[] PasswordHash(string password, byte[] salt, int spinCount)
        {
            var h = Sha512(Concat(salt, Encoding.Unicode.GetBytes(password)));
            using (var sha = SHA512.Create())
            {
                var buffer = new byte[4 + h.Length];
                for (var i = 0; i < spinCount; i++)
                {
                    BitConverter.GetBytes(i).CopyTo(buffer, 0);
                    h.CopyTo(buffer, 4);
                    h = sha.ComputeHash(buffer);
                }
            }
            return h;
        }

        static byte[] PasswordKey(byte[] hash, byte[] blockKey, int keyBytes) => Fit(Sha512(Concat(hash, blockKey)), keyBytes, 0x36);
        static byte[] DataIv(byte[] keySalt, byte[] blockKey) => Fit(Sha512(Concat(keySalt, blockKey)), BlockSize, 0x36);

        static byte[] CryptPackage(bool encrypt, byte[] key, byte[] keySalt, byte[] data)
        {
            var output = new MemoryStream();
            for (int offset = 0, segment = 0; offset < data.Length; offset += SegmentLength, segment++)
            {
                var chunk = new byte[Math.Min(SegmentLength, data.Length - offset)];
                Array.Copy(data, offset, chunk, 0, chunk.Length);
                var iv = Fit(Sha512(Concat(keySalt, BitConverter.GetBytes(segment))), BlockSize, 0x36);
                var r = Aes(encrypt, key, iv, chunk);
                output.Write(r, 0, r.Length);
            }
            return output.ToArray();
        }

        /// <summary>Encrypts an xlsx package with <paramref name="password"/> into an OLE compound file.</summary>
        public static byte[] Encrypt(byte[] package, string password)
        {
            var keyBytes = KeyBits / 8;
            var keySalt = Random(SaltSize);
            var pwdSalt = Random(SaltSize);
            var secretKey = Random(keyBytes);
            var hash = PasswordHash(password, pwdSalt, SpinCount);
            var verifierInput = Random(SaltSize);
            var encVerifierInput = Aes(true, PasswordKey(hash, BlockVerifierInput, keyBytes), pwdSalt, verifierInput);
            var encVerifierValue = Aes(true, PasswordKey(hash, BlockVerifierValue, keyBytes), pwdSalt, Sha512(verifierInput));
            var encKeyValue = Aes(true, PasswordKey(hash, BlockKeyValue, keyBytes), pwdSalt, secretKey);

            var encryptedPackage = Concat(BitConverter.GetBytes((long)package.Length), CryptPackage(true, secretKey, keySalt, package));
            var hmacKey = Random(HashSize);
            byte[] hmacValue;
            using (var hmac = new HMACSHA512(hmacKey)) hmacValue = hmac.ComputeHash(encryptedPackage);
            var encHmacKey = Aes(true, secretKey, DataIv(keySalt, BlockHmacKey), hmacKey);
            var encHmacValue = Aes(true, secretKey, DataIv(keySalt, BlockHmacValue), hmacValue);

            XAttribute[] Common(byte[] salt) => new[]
            {
                new XAttribute("saltSize", SaltSize), new XAttribute("blockSize", BlockSize), new XAttribute("keyBits", KeyBits),
                new XAttribute("hashSize", HashSize), new XAttribute("cipherAlgorithm", "AES"), new XAttribute("cipherChaining", "ChainingModeCBC"),
                new XAttribute("hashAlgorithm", "SHA512"), new XAttribute("saltValue", Convert.ToBase64String(salt)),
            };
            var xml = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(Enc + "encryption", new XAttribute(XNamespace.Xmlns + "p", Pwd.NamespaceName),
                    new XElement(Enc + "keyData", Common(keySalt)),
                    new XElement(Enc + "dataIntegrity", new XAttribute("encryptedHmacKey", Convert.ToBase64String(encHmacKey)),
                        new XAttribute("encryptedHmacValue", Convert.ToBase64String(encHmacValue))),
                    new XElement(Enc + "keyEncryptors",
                        new XElement(Enc + "keyEncryptor", new XAttribute("uri", Pwd.NamespaceName),
                            new XElement(Pwd + "encryptedKey", new XAttribute("spinCount", SpinCount), Common(pwdSalt),
                                new XAttribute("encryptedVerifierHashInput", Convert.ToBase64String(encVerifierInput)),
                                new XAttribute("encryptedVerifierHashValue", Convert.ToBase64String(encVerifierValue)),
                                new XAttribute("encryptedKeyValue", Convert.ToBase64String(encKeyValue)))))));
            var xmlText = new MemoryStream();
            using (var w = new StreamWriter(xmlText, new UTF8Encoding(false))) xml.Save(w, SaveOptions.DisableFormatting);
            var info = Concat(BitConverter.GetBytes((ushort)4), BitConverter.GetBytes((ushort)4), BitConverter.GetBytes(0x40), xmlText.ToArray());

            var result = new MemoryStream();
            using (var root = RootStorage.Create(result, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
            {
                Put(root, "EncryptionInfo", info);
                Put(root, "EncryptedPackage", encryptedPackage);
                WriteDataSpaces(root.CreateStorage("\u0006DataSpaces"));
            }
            return result.ToArray();
        }

        static void Put(Storage storage, string name, byte[] data)
        {
            using (var s = storage.CreateStream(name)) s.Write(data, 0, data.Length);
        }

        // UNICODE-LP-P4: byte length, UTF-16LE text, padded to 4 bytes.
        static byte[] Lp(string text)
        {
            var b = Encoding.Unicode.GetBytes(text);
            return Concat(BitConverter.GetBytes(b.Length), b, new byte[(4 - b.Length % 4) % 4]);
        }

        static byte[] U32(int v) => BitConverter.GetBytes(v);
        static byte[] Versions() => Concat(BitConverter.GetBytes((ushort)1), BitConverter.GetBytes((ushort)0),
            BitConverter.GetBytes((ushort)1), BitConverter.GetBytes((ushort)0), BitConverter.GetBytes((ushort)1), BitConverter.GetBytes((ushort)0));

        static void WriteDataSpaces(Storage ds)
        {
            Put(ds, "Version", Concat(Lp("Microsoft.Container.DataSpaces"), Versions()));
            var entryBody = Concat(U32(1), U32(0), Lp("EncryptedPackage"), Lp("StrongEncryptionDataSpace"));
            Put(ds, "DataSpaceMap", Concat(U32(8), U32(1), U32(entryBody.Length + 4), entryBody));
            Put(ds.CreateStorage("DataSpaceInfo"), "StrongEncryptionDataSpace", Concat(U32(8), U32(1), Lp("StrongEncryptionTransform")));
            var id = Lp("{FF9A3F03-56EF-4613-BDD5-5A41C1D07246}");
            var header = Concat(U32(4 + 4 + id.Length), U32(1), id, Lp("Microsoft.Container.EncryptionTransform"), Versions());
            Put(ds.CreateStorage("TransformInfo").CreateStorage("StrongEncryptionTransform"), "\u0006Primary",
                Concat(header, U32(0), U32(0), U32(0), U32(4)));
        }

        /// <summary>Decrypts an agile-encrypted package; wrong password throws.</summary>
        public static byte[] Decrypt(byte[] file, string password)
        {
            byte[] info, package;
            using (var root = RootStorage.Open(new MemoryStream(file), StorageModeFlags.None))
            {
                // A compound file without these two streams, such as a binary .xls workbook, is
                // refused here, while Aspose.Cells itself loads binary .xls workbooks.
                if (!root.TryOpenStream("EncryptionInfo", out var infoStream) || !root.TryOpenStream("EncryptedPackage", out var packageStream))
                    throw new NotSupportedException("Old binary .xls workbooks cannot be opened in this build (Aspose.Cells stand-in on ClosedXML reads xlsx/xlsm only).");
                using (infoStream) info = ReadAll(infoStream);
                using (packageStream) package = ReadAll(packageStream);
            }
            if (info.Length < 8 || BitConverter.ToUInt16(info, 0) != 4 || BitConverter.ToUInt16(info, 2) != 4)
                throw new NotSupportedException("Only agile-encrypted workbooks can be opened in this build.");
            if (string.IsNullOrEmpty(password))
                throw new InvalidOperationException("The workbook is encrypted: a password is required.");
            var xml = XDocument.Parse(Encoding.UTF8.GetString(info, 8, info.Length - 8));
            var keyData = xml.Root.Element(Enc + "keyData");
            var encKey = xml.Root.Descendants(Pwd + "encryptedKey").FirstOrDefault() ?? throw new NotSupportedException("Workbook is not password encrypted.");
            if ((string)keyData.Attribute("cipherAlgorithm") != "AES" || (string)encKey.Attribute("hashAlgorithm") != "SHA512" && (string)encKey.Attribute("hashAlgorithm") != "SHA1")
                throw new NotSupportedException("Unsupported workbook encryption algorithm.");
            var keyBytes = (int)encKey.Attribute("keyBits") / 8;
            var pwdSalt = Convert.FromBase64String((string)encKey.Attribute("saltValue"));
            var hash = PasswordHash(password, pwdSalt, (int)encKey.Attribute("spinCount"));
            if ((string)encKey.Attribute("hashAlgorithm") != "SHA512") throw new NotSupportedException("Only SHA-512 agile encryption is supported.");
            var verifierInput = Aes(false, PasswordKey(hash, BlockVerifierInput, keyBytes), pwdSalt, Convert.FromBase64String((string)encKey.Attribute("encryptedVerifierHashInput")));
            var verifierValue = Aes(false, PasswordKey(hash, BlockVerifierValue, keyBytes), pwdSalt, Convert.FromBase64String((string)encKey.Attribute("encryptedVerifierHashValue")));
            var expected = Sha512(verifierInput.Take((int)encKey.Attribute("saltSize")).ToArray());
            // A wrong password ends in InvalidOperationException in this stub, whereas
            // Aspose.Cells reports it as a CellsException whose code is IncorrectPassword.
            if (!expected.SequenceEqual(verifierValue.Take(expected.Length)))
                throw new InvalidOperationException("Invalid password.");
            var secretKey = Aes(false, PasswordKey(hash, BlockKeyValue, keyBytes), pwdSalt, Convert.FromBase64String((string)encKey.Attribute("encryptedKeyValue"))).Take(keyBytes).ToArray();
            var keySalt = Convert.FromBase64String((string)keyData.Attribute("saltValue"));
            var size = BitConverter.ToInt64(package, 0);
            var plain = CryptPackage(false, secretKey, keySalt, package.Skip(8).ToArray());
            return plain.Take((int)size).ToArray();
        }

        static byte[] ReadAll(Stream s) { var m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); }
    }
}
