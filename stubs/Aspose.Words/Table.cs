// Stands in for Aspose.Words.Tables.Table.LeftIndent (the table's indent from the left margin, in points), as its
// caller in Fenleno.ExtensionKit.Modules.Reporting (advanced Word report tables) sets it. Kept in the table's w:tblInd, which DocxIO writes out.
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Tables
{
    public partial class Table
    {
        public double LeftIndent
        {
            get => (RawProperties?.TableIndentation?.Width?.Value ?? 0) / 20.0;
            set
            {
                if (RawProperties == null && value == 0)
                    return; // nothing to keep: DocxIO then gives the table its default single borders
                if (RawProperties == null)
                    RawProperties = new W.TableProperties(new W.TableWidth { Width = "0", Type = W.TableWidthUnitValues.Auto },
                        new W.TableBorders(new W.TopBorder { Val = W.BorderValues.Single, Size = 4 }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                            new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                            new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 }));
                RawProperties.TableIndentation = new W.TableIndentation { Width = (int)System.Math.Round(value * 20), Type = W.TableWidthUnitValues.Dxa };
            }
        }
    }
}
