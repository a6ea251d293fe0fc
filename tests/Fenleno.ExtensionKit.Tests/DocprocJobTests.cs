// Fenleno.ExtensionKit.Modules.DocumentProcessing (document processing) and Fenleno.ExtensionKit.Common.Ocr (OCR): state actions run through DocumentProcessingModule.RunAction (the
// step ExecuteRule reaches after the closed licence gate) on objects with a docx/PDF file in the in-memory vault;
// output files are read back with poppler (pdftotext, pdfinfo). DocumentOperationsTests covers the PDF helpers beneath.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Common.Ocr;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Configuration = Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Configuration;
using Step = Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.DocumentProcessingStateActionConfig;

namespace Fenleno.ExtensionKit.Tests
{
    /// <summary>
    /// Builds docx and PDF fixtures, stores them as objects in an in-memory vault, runs one
    /// document-processing state action on each object, and then checks the latest files with
    /// poppler tools or reads the object's title. Each test gets a fresh instance, so each gets its
    /// own vault, module and temp directory, and Dispose removes that directory. Data flows from
    /// Docx or Pdf through Create, which makes the object, then through Run, which builds a Step,
    /// lets the test set it and hands it to RunAction. Files and Title read the result back, and
    /// Scan renders a strip of a PDF to PNG for the OCR and image tests.
    /// </summary>
    public class DocprocJobTests : IDisposable
    {
        // Tesseract runs its OpenMP threads one at a time: on a busy machine spinning threads make one page take seconds.
        static DocprocJobTests() => Environment.SetEnvironmentVariable("OMP_THREAD_LIMIT", "1");

        // Built as VaultApplication.CreateDocumentProcessingModule builds it (no licence); Run is the step below the gate.
        private sealed class Module : DocumentProcessingModule
        {
            public Module(Vault vault) : base(null, new Configuration { Enabled = true }, new EnvironmentsConfiguration(), "DocprocJobTests", vault, null) { }
            /// <summary>
            /// RunAction needs both a rule and an action, so the action is wrapped in a one-rule
            /// rule named "R" whose DocumentStateActions hold only that action.
            /// </summary>
            public ObjVer Run(Vault vault, ObjID id, Step action)
                => RunAction(new DocumentProcessingRule { Name = "R", DocumentStateActions = new[] { action } }, action, id, vault);
        }

        /// <summary>
        /// Each test gets its own vault instance, so objects and version labels created in one test
        /// are not seen by another.
        /// </summary>
        private readonly Vault vault = new Vault();
        private readonly Module module;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets its own
        /// folder under the system temp path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dpj-" + Guid.NewGuid().ToString("N"));

        public DocprocJobTests() { module = new Module(vault); Directory.CreateDirectory(dir); }

        /// <summary>
        /// Only IOException is swallowed, for example when a file is still held open; any other
        /// exception still fails the test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        /// <summary>
        /// When set is null the action keeps the defaults of a new Step with only Action filled in.
        /// </summary>
        private ObjVer Run(ObjID id, StateActionType type, Action<Step> set = null)
        {
            var action = new Step { Action = type };
            set?.Invoke(action);
            return module.Run(vault, id, action);
        }

        /// <summary>
        /// A name containing a dot is used as the file name, otherwise it is taken as an extension
        /// under a GUID name: Tmp("photo.png") gives "&lt;dir&gt;/photo.png", while Tmp("png")
        /// gives "&lt;dir&gt;/&lt;guid&gt;.png". Reusing a dotted name returns the same path.
        /// </summary>
        private string Tmp(string name) => Path.Combine(dir, name.Contains('.') ? name : Guid.NewGuid().ToString("N") + "." + name);

        // A docx written with the Open XML SDK, one page per text.
        private string Docx(string name, params string[] pages)
        {
            var path = Tmp(name);
            // Disposing the package at the end of the using block writes it to path before the
            // method returns it.
            using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var body = new Body();
                // The first text goes into a plain run, and every later paragraph starts with a
                // page break before its text, so n texts give n pages.
                for (int i = 0; i < pages.Length; i++)
                    body.Append(new Paragraph(i == 0 ? new Run(new Text(pages[i])) : new Run(new Break { Type = BreakValues.Page }, new Text(pages[i]))));
                doc.AddMainDocumentPart().Document = new Document(body);
            }
            return path;
        }

        private string Pdf(string name, params string[] pages)
        {
            var path = Tmp(name);
            // The intermediate docx has a random name, and Aspose.Words turns its page breaks into
            // separate PDF pages.
            new Aspose.Words.Document(Docx("docx", pages)).Save(path, Aspose.Words.SaveFormat.Pdf);
            return path;
        }

        private static string Exec(string exe, string args)
        {
            var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard output is read to the end before WaitForExit so the child cannot block on a
            // full output pipe.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        // Page texts by pdftotext in content order (pages end with a form feed), white space dropped.
        private static string[] Pages(string pdf) => Enumerable.Reverse(Exec("pdftotext", $"-raw \"{pdf}\" -").Split('\f')).Skip(1).Reverse()
            .Select(t => new string(t.Where(c => !char.IsWhiteSpace(c)).ToArray())).ToArray();

        private ObjID Create(string title, params string[] files)
        {
            var props = new PropertyValues();
            // Property 100 is given lookup value 0 and property 0 carries the title, which is the
            // property Title reads back later.
            var cls = new PropertyValue { PropertyDef = 100 };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, 0);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            // Index -1 appends each value at the end of the collection.
            props.Add(-1, cls);
            props.Add(-1, name);
            var source = new SourceObjectFiles();
            // Each file is added under its name without extension and its extension without the
            // dot, so "Contract.docx" becomes name "Contract" and extension "docx".
            foreach (var f in files) source.AddFile(Path.GetFileNameWithoutExtension(f), Path.GetExtension(f).TrimStart('.'), f);
            // The single-file flag is true only for exactly one file, and the object is created
            // checked in as version 1.
            return vault.ObjectOperations.CreateNewObjectEx(0, props, source, files.Length == 1, true).ObjVer.ObjID;
        }

        // The latest files of the object, downloaded: name -> local path.
        private Dictionary<string, string> Files(ObjID id)
        {
            // The latest version is fetched without allowing a checked-out version and is
            // refreshed from the server, so a check-in left undone by an action is not read.
            var latest = vault.ObjectOperations.GetLatestObjVer(id, false, true);
            // Keys are file-system names with extension, so two files with the same name would
            // make ToDictionary throw. Each file is downloaded to a fresh GUID path that keeps its
            // extension.
            return vault.ObjectFileOperations.GetFiles(latest).Cast<ObjectFile>().ToDictionary(f => f.GetNameForFileSystem(), f =>
            {
                var path = Tmp(f.Extension);
                vault.ObjectFileOperations.DownloadFile(f.ID, f.Version, path);
                return path;
            });
        }

        /// <summary>
        /// The title is the display value of property 0 on the latest version.
        /// </summary>
        private string Title(ObjID id) => vault.ObjectPropertyOperations.GetProperty(vault.ObjectOperations.GetLatestObjVer(id, false, true), 0).TypedValue.DisplayValue;

        [Fact]
        public void ConvertToPdf_ReplacesTheDocxWithItsPdf_AndUndoBringsItBack()
        {
            var docx = Docx("Contract.docx", "First page", "Second page");
            var id = Create("Contract", docx);

            var after = Run(id, StateActionType.ConvertToPdf);
            // The conversion checks in one new version, so the object moves from version 1 to 2.
            Assert.Equal(2, after.Version);
            var files = Files(id);
            Assert.Equal(new[] { "Contract.pdf" }, files.Keys);
            // Pages drops white space, so "First page" is compared as "Firstpage".
            Assert.Equal(new[] { "Firstpage", "Secondpage" }, Pages(files["Contract.pdf"]));
            // The new version is labelled with the action's name (an item of the version label list 3, added on first use).
            var label = vault.ValueListItemOperations.GetValueListItems(3, true, MFExternalDBRefreshType.MFExternalDBRefreshTypeNone).Cast<ValueListItem>().Single();
            Assert.Equal("ConvertToPdfStateAction", label.Name);
            // The new version's property 29 must refer to that one label item as its second
            // lookup.
            Assert.Equal(label.ID, vault.ObjectPropertyOperations.GetProperty(after, 29).TypedValue.GetValueAsLookups()[1].Item);

            Run(id, StateActionType.UndoPdfConversion);
            files = Files(id);
            Assert.Equal(new[] { "Contract.docx" }, files.Keys);
            // A byte-for-byte match shows the undo brings back the stored docx itself, not a new
            // conversion of the PDF.
            Assert.Equal(File.ReadAllBytes(docx), File.ReadAllBytes(files["Contract.docx"]));
        }

        [Fact]
        public void RestoreOriginal_FindsTheLabelledVersionBeforeTheConversion()
        {
            var docx = Docx("Offer.docx", "Only page");
            var id = Create("Offer", docx);
            Run(id, StateActionType.ConvertToPdf);

            // Restore runs on version 2, which holds only the PDF, so the docx can only come from
            // an earlier version.
            Run(id, StateActionType.RestoreOriginal);
            var files = Files(id);
            Assert.Equal(new[] { "Offer.docx" }, files.Keys);
            Assert.Equal(File.ReadAllBytes(docx), File.ReadAllBytes(files["Offer.docx"]));
        }

        [Fact]
        public void FilesOutsideTheWildcardsOrTheSupportedTypes_AreLeftAsTheyAre()
        {
            var letter = Create("Letter", Docx("Letter.docx", "Text"));
            // The three bytes are not a real image; the test only checks that they come back
            // unchanged.
            File.WriteAllBytes(Tmp("photo.png"), new byte[] { 1, 2, 3 });
            var photo = Create("Photo", Tmp("photo.png"));

            // No file matches the wildcard: no check-out, the same version comes back.
            Assert.Equal(1, Run(letter, StateActionType.ConvertToPdf, a => a.ConvertToPdf.FilenameWildcardsConfig = new EkPlaceholderText[] { "Other*" }).Version);
            Assert.Equal(new[] { "Letter.docx" }, Files(letter).Keys);

            // A file type the module does not handle is skipped, but the version is still checked in with its label.
            Assert.Equal(2, Run(photo, StateActionType.ConvertToPdf).Version);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Files(photo)["photo.png"]));

            // An action without a type reaches the factory, which refuses it.
            Assert.Throws<ArgumentException>(() => module.Run(vault, letter, new Step()));
        }

        [Fact]
        public void AddWatermark_StampsEveryPage_AndRemoveWatermarkTakesItOff()
        {
            var id = Create("Report", Pdf("pdf", "Alpha", "Beta"));

            Run(id, StateActionType.AddWatermark, a => a.AddWatermarks.Watermark = new[] { new WatermarkConfig { Text = "CONFIDENTIAL", Size = 30 } });
            // pdftotext lists the stamped text after each page's own text, so each page reads
            // "<page text>CONFIDENTIAL".
            Assert.Equal(new[] { "AlphaCONFIDENTIAL", "BetaCONFIDENTIAL" }, Pages(Files(id).Values.Single()));

            // Removal brings back the bare page texts, with the watermark gone from both pages.
            Run(id, StateActionType.RemoveWatermark);
            Assert.Equal(new[] { "Alpha", "Beta" }, Pages(Files(id).Values.Single()));
        }

        [Theory]
        [InlineData(MergeMode.AddToSourceFile)]
        [InlineData(MergeMode.CreateNewFileOnSource)]
        public void MergeDocuments_AppendsTheOtherFileOfTheObject(MergeMode mode)
        {
            // The object holds two files, main.pdf with two pages and appendix.pdf with one page.
            var id = Create("Bundle", Pdf("main.pdf", "Main one", "Main two"), Pdf("appendix.pdf", "Appendix"));

            Run(id, StateActionType.MergeDocuments, a =>
            {
                a.MergeDocuments.FilenameWildcardsConfig = new[] { "main*" };
                a.MergeDocuments.MergeMode = mode;
                // The file to append is picked from the same object by the wildcard "appendix*",
                // while the target is picked by "main*".
                a.MergeDocuments.Merge = new[] { new MergeConfig { File = new ObjectFileSelector { Mode = Mode.SourceObject, FilenameWildcard = "appendix*" } } };
            });

            // Into the source file, or into a new file "merged-<name>" beside it.
            var files = Files(id);
            var merged = mode == MergeMode.AddToSourceFile ? "main.pdf" : "merged-main.pdf";
            Assert.Equal(new[] { "Mainone", "Maintwo", "Appendix" }, Pages(files[merged]));
            // AddToSourceFile grows main.pdf in place and keeps 2 files; CreateNewFileOnSource
            // adds a third file and leaves main.pdf as it was.
            Assert.Equal(mode == MergeMode.AddToSourceFile ? 2 : 3, files.Count);
            if (mode != MergeMode.AddToSourceFile) Assert.Equal(new[] { "Mainone", "Maintwo" }, Pages(files["main.pdf"]));
            Assert.Equal(new[] { "Appendix" }, Pages(files["appendix.pdf"]));
        }

        [Fact]
        public void MergeDocuments_WithoutMergeFiles_LeavesTheFileAndChecksTheObjectIn()
        {
            var id = Create("Single", Pdf("main.pdf", "Main one"));

            // Even with nothing to merge the action checks in a new version (1 to 2) and leaves
            // the object checked in.
            Assert.Equal(2, Run(id, StateActionType.MergeDocuments).Version);
            Assert.False(vault.ObjectOperations.IsObjectCheckedOut(id));
            Assert.Equal(new[] { "Mainone" }, Pages(Files(id)["main.pdf"]));
        }

        [Fact]
        public void SplitDocument_AddsOneFilePerPageGroup()
        {
            var id = Create("Scan", Pdf("pdf", "P1", "P2", "P3"));

            Run(id, StateActionType.SplitDocument, a =>
            {
                // With 2 pages per split, 3 pages become the groups [1,2] and [3].
                a.SplitDocumentSettings.SplitOptions = new SplitOptionsConfig { SplitMode = SplitMode.Interval, PagesPerSplit = 2 };
                a.SplitDocumentSettings.SaveOptions = new SaveOptionsConfig { SaveMode = SaveMode.SaveToSource, FileNameTemplate = "part" };
            });

            var files = Files(id);
            // The source file stays, so the object ends with 1 + 2 = 3 files, named from the
            // template as "part-1.pdf" and "part-2.pdf".
            Assert.Equal(3, files.Count);
            Assert.Equal(new[] { "P1", "P2" }, Pages(files["part-1.pdf"]));
            Assert.Equal(new[] { "P3" }, Pages(files["part-2.pdf"]));
        }

        [Fact]
        public void AddBarcode_ThenReadBarcode_PutsItsTextIntoAProperty()
        {
            var id = Create("Coded", Pdf("pdf", "Alpha"));

            Run(id, StateActionType.AddBarcode, a => a.AddBarcodes.Barcode = new[] { new BarcodeConfig { BarcodeText = "HELLO-42", Width = 100, Height = 100, OnPages = PageFilter.All } });
            // The pdfimages listing only contains "image" in its type column if at least one image
            // was placed in the PDF.
            Assert.Contains("image", Exec("pdfimages", $"-list \"{Files(id).Values.Single()}\""));

            // The decoded QR text is written to property 0, the title, which is why Title returns
            // it.
            Run(id, StateActionType.ReadBarcode, a => a.ReadBarcode.Barcode = new[] { new ReadBarcodeConfig { Property = new MFiles.VAF.Configuration.MFIdentifier(0), SimbologyType = SimbologyType.QR } });
            Assert.Equal("HELLO-42", Title(id));
        }

        [Fact]
        public void EncryptFile_ThenDecryptFile()
        {
            var id = Create("Secret", Pdf("pdf", "Alpha"));

            Run(id, StateActionType.EncryptFile, a => a.EncryptFile.Encryption = new EncryptionConfig { Password = "pw" });
            // -upw gives pdfinfo the user password "pw" so it can open the file, and the spacing
            // matches pdfinfo's column alignment.
            Assert.Contains("Encrypted:       yes", Exec("pdfinfo", $"-upw pw \"{Files(id).Values.Single()}\""));

            Run(id, StateActionType.DecryptFile, a => a.DecryptFile.Decryption = new DecryptionConfig { Password = "pw" });
            var plain = Files(id).Values.Single();
            // The decrypted file opens in pdfinfo without a password and keeps its text.
            Assert.Contains("Encrypted:       no", Exec("pdfinfo", $"\"{plain}\""));
            Assert.Equal(new[] { "Alpha" }, Pages(plain));
        }

        // The top strip of the text's page as a PNG (150 dpi), small enough for a quick OCR.
        private string Scan(string text)
        {
            var png = Tmp("png");
            // pdftoppm -singlefile writes "<root>.png", so the path is passed without its
            // 4-character ".png". At 150 dpi the 1240 x 300 pixel crop covers 1240 * 72 / 150 =
            // 595.2 by 300 * 72 / 150 = 144 points of the page top.
            Exec("pdftoppm", $"-r 150 -png -singlefile -x 0 -y 0 -W 1240 -H 300 \"{Pdf("pdf", text)}\" \"{png.Substring(0, png.Length - 4)}\"");
            return png;
        }

        [Fact]
        public void ConvertToSearchablePdf_ThenOpticalTextExtraction_FillsAPropertyFromTheScan()
        {
            // A PDF holding only a picture of its text, placed with PDFsharp.
            var scan = Tmp("pdf");
            using (var doc = new PdfSharp.Pdf.PdfDocument())
            {
                var page = doc.AddPage();
                // A page of 595 x 144 points matches the 1240 x 300 pixel crop at 150 dpi, so the
                // picture is drawn at its scanned scale.
                page.Width = PdfSharp.Drawing.XUnit.FromPoint(595);
                page.Height = PdfSharp.Drawing.XUnit.FromPoint(144);
                using (var g = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
                using (var image = PdfSharp.Drawing.XImage.FromFile(Scan("Invoice number 4711")))
                    g.DrawImage(image, 0, 0, 595, 144);
                doc.Save(scan);
            }
            var id = Create("Invoice", scan);
            // Before OCR the PDF has no text layer, so pdftotext yields one empty page.
            Assert.Equal(new[] { "" }, Pages(Files(id).Values.Single()));

            Run(id, StateActionType.ConvertToSearchablePdf);
            // After conversion the page carries OCR text, compared without white space.
            Assert.Contains("Invoicenumber4711", Pages(Files(id).Values.Single()).Single());

            // With anchor "number" the extracted value is the word after it, 4711, which is
            // written to property 0.
            Run(id, StateActionType.OpticalTextExtraction, a => a.OpticalTextExtraction.OpticalTextExtraction = new[]
            {
                new OpticalTextExtractionConfig { Property = new MFiles.VAF.Configuration.MFIdentifier(0), ExtractionTextLocationType = ExtractionTextLocationType.AnchorText, AnchorText = "number" }
            });
            Assert.Equal("4711", Title(id));
        }

        [Fact]
        public void OcrEngine_ReadsTextFromAnImage()
        {
            // The OCR engine is called directly on the PNG bytes with English only, without a
            // vault or an action.
            Assert.Contains("Delivery note 42", OcrEngine.ExtractTextFromImage(File.ReadAllBytes(Scan("Delivery note 42")), new[] { OcrLanguage.English }));
        }

        [Fact]
        public void OpticalTextExtraction_WithoutTheAnchorInTheFile_LeavesTheTitle()
        {
            var id = Create("Order", Pdf("pdf", "Delivery date"));
            Run(id, StateActionType.OpticalTextExtraction, a => a.OpticalTextExtraction.OpticalTextExtraction = new[]
            {
                new OpticalTextExtractionConfig { Property = new MFiles.VAF.Configuration.MFIdentifier(0), ExtractionTextLocationType = ExtractionTextLocationType.AnchorText, AnchorText = "number" }
            });
            // The file has no "number" anchor, so nothing is written and the title stays as
            // created.
            Assert.Equal("Order", Title(id));
        }

        [Fact]
        public void AddSignature_DrawsTheImageOnTheLastPage()
        {
            var id = Create("Agreement", Pdf("pdf", "Alpha", "Beta"));
            // The signature is the scanned PNG, 1240 pixels wide.
            var signature = Scan("Signed");

            Run(id, StateActionType.AddSignature, a => a.AddSignatures.Signature = new[] { new SignatureConfig
            {
                SignatureType = SignatureType.Image,
                Resource = new ImageConfig { ResourceType = ResourceSource.FromPath, Path = signature, MaxWidth = 100 }
            } });

            // pdfimages -list: two header lines, then one row per image: page first, x-ppi 13th. The 1240 pixels wide
            // picture is drawn 100 points wide: 1240 * 72 / 100 = 893 ppi.
            var pdf = Files(id).Values.Single();
            // Blank lines are filtered out, so exactly one image row must remain after the two
            // header lines.
            var image = Assert.Single(Exec("pdfimages", $"-list \"{pdf}\"").Split('\n').Skip(2), l => l.Trim() != "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Page 2 is the last page, and column 3 holds the width in pixels.
            Assert.Equal(("2", "1240", "893"), (image[0], image[3], image[12]));
            // The drawn signature adds no text, so both page texts stay the same.
            Assert.Equal(new[] { "Alpha", "Beta" }, Pages(pdf));
        }

        [Fact]
        public void OpticalTextExtraction_KeepsTheValueOfAnEarlierFile_WhenTheLastFileHasNone()
        {
            // a.pdf contains the anchor and b.pdf does not, and b.pdf is read after a.pdf.
            var id = Create("Order", Pdf("a.pdf", "Invoice number 4711"), Pdf("b.pdf", "Delivery date"));
            Run(id, StateActionType.OpticalTextExtraction, a => a.OpticalTextExtraction.OpticalTextExtraction = new[]
            {
                new OpticalTextExtractionConfig { Property = new MFiles.VAF.Configuration.MFIdentifier(0), ExtractionTextLocationType = ExtractionTextLocationType.AnchorText, AnchorText = "number" }
            });
            // The value found in a.pdf survives because b.pdf, read last, has no match.
            Assert.Equal("4711", Title(id));
        }

        [Fact]
        public void SyncFileNamesWithObjectTitle_RenamesAFileThatCarriesAnEarlierTitle()
        {
            var id = Create("Contract", Pdf("Contract.pdf", "Text"));
            // The title is changed in a separate check-out and check-in, which leaves the file
            // still named "Contract.pdf" at version 2.
            var checkedOut = vault.ObjectOperations.CheckOut(id).ObjVer;
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, "Contract signed");
            vault.ObjectPropertyOperations.SetProperty(checkedOut, name);
            vault.ObjectOperations.CheckIn(checkedOut);

            Run(id, StateActionType.SyncFileNamesWithObjectTitle);
            // The file gets the new title and keeps its extension.
            Assert.Equal(new[] { "Contract signed.pdf" }, Files(id).Keys);
        }
    }
}
