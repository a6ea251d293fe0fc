/*
 * Stamps a text watermark onto one Aspose PDF page. Draw builds a bold Arial TextStamp from the
 * Text, Color and Size properties, centres it on the page rotated 45 degrees, and adds it to that
 * page; the PageFilter given to the constructor goes to the AsposePdfOverlay base.
 */
using System.Drawing;
using Aspose.Pdf;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using Color = Aspose.Pdf.Color;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Watermark
{
    public sealed class AsposePdfWatermark : AsposePdfOverlay
    {
        public string Text { get; set; }
        public System.Drawing.Color Color { get; set; }
        public float Size { get; set; }

        public AsposePdfWatermark(PageFilter pageFilter, string text, System.Drawing.Color color, float size)
             : base(pageFilter)
        { PageFilter = pageFilter; Text = text; Color = color; Size = size; }

        public override void Draw(Aspose.Pdf.Page page)
        {
            var textStamp = new TextStamp(Text);
            {
                textStamp.XIndent = 100;
                textStamp.YIndent = 100;
                textStamp.RotateAngle = 45;

                textStamp.VerticalAlignment = VerticalAlignment.Center;
                textStamp.HorizontalAlignment = HorizontalAlignment.Center;

                textStamp.TextState.Font = Aspose.Pdf.Text.FontRepository.FindFont("Arial");
                // Size is used as the font size of the stamp text, not as a scale factor for the
                // stamp.
                textStamp.TextState.FontSize = Size;
                textStamp.TextState.FontStyle = Aspose.Pdf.Text.FontStyles.Bold;
                textStamp.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color);
                // Opacity comes from the colour's alpha channel scaled to 0..1: A = 128 gives 128
                // / 255 ≈ 0.50, and A = 255 gives a fully opaque stamp.
                textStamp.Opacity = (Color.A / 255f);

                page.AddStamp(textStamp);
            }
        }

        bool _disposed = false; // To detect redundant calls
        protected override void Dispose(bool safeToDispose)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
