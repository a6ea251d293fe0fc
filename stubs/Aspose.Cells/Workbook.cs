// Stand-in for Aspose.Cells (Aspose's spreadsheet library), namespace Aspose.Cells: Workbook, its
// settings, load options, save formats and the licence. Workbooks are read and written with the served
// ClosedXML 0.105.1 (xlsx/xlsm); password-protected workbooks are encrypted/decrypted in OfficeCrypto.cs.
// Not available in this build: the old binary .xls format (NotSupportedException). Saving as PDF writes a plain PDF of
// each sheet's cell text grid (PdfWriter.cs). The licence stand-in always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    /// <summary>File formats for <see cref="Workbook.Save(Stream, SaveFormat)"/>.</summary>
    public enum SaveFormat
    {
        Auto = 0,
        Csv = 1,
        Xlsx = 6,
        Xlsm = 7,
        Excel97To2003 = 5,
        Pdf = 13,
    }

    /// <summary>The format a workbook was loaded from.</summary>
    public enum FileFormatType
    {
        Excel97To2003 = 5,
        Xlsx = 6,
    }

    /// <summary>Options for opening a workbook.</summary>
    public partial class LoadOptions
    {
        public LoadOptions() { }
        /// <summary>Password of an encrypted workbook.</summary>
        public string Password { get; set; }
    }

    /// <summary>Workbook-wide settings.</summary>
    public partial class WorkbookSettings
    {
        /// <summary>Password that encrypts the workbook when saved (agile AES-256 encryption).</summary>
        public string Password { get; set; }
    }

    /// <summary>An Excel workbook backed by a ClosedXML <see cref="XLWorkbook"/>.</summary>
    public partial class Workbook : IDisposable
    {
        internal XLWorkbook Xl { get; private set; }
        readonly Dictionary<IXLWorksheet, Worksheet> _sheets = new Dictionary<IXLWorksheet, Worksheet>();

        /// <summary>A new workbook with one empty sheet "Sheet1".</summary>
        public Workbook()
        {
            Xl = new XLWorkbook();
            Xl.Worksheets.Add("Sheet1");
            Worksheets = new WorksheetCollection(this);
        }

        public Workbook(string file) : this(file, null) { }

        public Workbook(string file, LoadOptions loadOptions)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            using (var stream = File.OpenRead(file))
                Load(stream, loadOptions);
            Worksheets = new WorksheetCollection(this);
        }

        public Workbook(Stream stream) : this(stream, null) { }

        public Workbook(Stream stream, LoadOptions loadOptions)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            Load(stream, loadOptions);
            Worksheets = new WorksheetCollection(this);
        }

        void Load(Stream stream, LoadOptions options)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            var bytes = buffer.ToArray();
            // An OLE compound file is either an encrypted xlsx (decrypted with the password) or an old .xls.
            if (OfficeCrypto.IsCompoundFile(bytes))
            {
                buffer = new MemoryStream(OfficeCrypto.Decrypt(bytes, options?.Password));
                Settings.Password = options?.Password; // stays encrypted on save unless cleared
            }
            Xl = new XLWorkbook(buffer);
        }

        public WorksheetCollection Worksheets { get; }

        public WorkbookSettings Settings { get; } = new WorkbookSettings();

        /// <summary>Only xlsx workbooks load in this build (an old .xls throws while loading).</summary>
        public FileFormatType FileFormat => FileFormatType.Xlsx;

        internal Worksheet Wrap(IXLWorksheet sheet)
        {
            if (sheet == null) return null;
            if (!_sheets.TryGetValue(sheet, out var w)) _sheets[sheet] = w = new Worksheet(this, sheet);
            return w;
        }

        internal void Forget(IXLWorksheet sheet) => _sheets.Remove(sheet);

        public void Save(string fileName)
        {
            var ext = Path.GetExtension(fileName ?? throw new ArgumentNullException(nameof(fileName))).ToLowerInvariant();
            Save(fileName, ext == ".pdf" ? SaveFormat.Pdf : ext == ".xlsm" ? SaveFormat.Xlsm : ext == ".xls" ? SaveFormat.Excel97To2003 : ext == ".csv" ? SaveFormat.Csv : SaveFormat.Xlsx);
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            using (var file = new MemoryStream())
            {
                Save(file, saveFormat);
                File.WriteAllBytes(fileName, file.ToArray());
            }
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            switch (saveFormat)
            {
                case SaveFormat.Pdf:
                    PdfWriter.Write(this, stream);
                    return;
                case SaveFormat.Csv:
                    WriteCsv(stream);
                    return;
                case SaveFormat.Excel97To2003:
                    throw new NotSupportedException("Saving the old binary .xls format is not supported in this build (ClosedXML writes xlsx/xlsm).");
            }
            if (Xl.Worksheets.Count == 0) Xl.Worksheets.Add("Sheet1");
            if (string.IsNullOrEmpty(Settings.Password))
            {
                Xl.SaveAs(stream, new SaveOptions { ValidatePackage = false });
                return;
            }
            using (var plain = new MemoryStream())
            {
                Xl.SaveAs(plain, new SaveOptions { ValidatePackage = false });
                var encrypted = OfficeCrypto.Encrypt(plain.ToArray(), Settings.Password);
                stream.Write(encrypted, 0, encrypted.Length);
            }
        }

        void WriteCsv(Stream stream)
        {
            var sheet = Worksheets[0];
            var writer = new StreamWriter(stream);
            for (var r = 0; r <= sheet.Cells.MaxDataRow; r++)
            {
                var values = new List<string>();
                for (var c = 0; c <= sheet.Cells.MaxDataColumn; c++)
                {
                    var s = sheet.Cells[r, c].StringValue ?? string.Empty;
                    values.Add(s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s);
                }
                writer.WriteLine(string.Join(",", values));
            }
            writer.Flush();
        }

        public void Dispose() => Xl?.Dispose();
    }

    /// <summary>Aspose.Cells licence: always refused in this build, no key is accepted.</summary>
    public partial class License
    {
        public void SetLicense(string licenseName)
            => throw new InvalidOperationException("Licence refused: this build accepts no Aspose.Cells licence.");

        public void SetLicense(Stream stream)
            => throw new InvalidOperationException("Licence refused: this build accepts no Aspose.Cells licence.");
    }
}
