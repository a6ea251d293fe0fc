// Stand-in for Aspose.Words.Fields: the barcode generator hook (IBarcodeGenerator, BarcodeParameters)
// that the parts implement.
using System.Drawing;

namespace Aspose.Words.Fields
{
    public partial class BarcodeParameters
    {
        public string BarcodeType { get; set; }
        public string BarcodeValue { get; set; }
        public string SymbolHeight { get; set; }
        public string ForegroundColor { get; set; }
        public string BackgroundColor { get; set; }
        public string SymbolRotation { get; set; }
        public string ScalingFactor { get; set; }
        public string PosCodeStyle { get; set; }
        public string CaseCodeStyle { get; set; }
        public string ErrorCorrectionLevel { get; set; }
        public bool DisplayText { get; set; }
        public bool AddStartStopChar { get; set; }
        public bool FixCheckDigit { get; set; }
        public string PostalAddress { get; set; }
        public bool IsBookmark { get; set; }
        public bool IsUSPostalAddress { get; set; }
        public string FacingIdentificationMark { get; set; }
    }

    public interface IBarcodeGenerator
    {
        Image GetBarcodeImage(BarcodeParameters parameters);
        Image GetOldBarcodeImage(BarcodeParameters parameters);
    }

    public partial class FieldOptions
    {
        public IBarcodeGenerator BarcodeGenerator { get; set; }
    }
}
