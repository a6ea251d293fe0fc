/*
 * Adds a text watermark to a PDF page with Aspose.Pdf: the text, colour and font size are kept as
 * settable properties, and Draw turns them into a bold Arial text stamp rotated 45 degrees and
 * centred on the page. The page filter goes to the AsposePdfOverlay base constructor. The colour's
 * alpha channel sets the stamp's opacity, not its RGB colour.
 */
using System.Drawing;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Color = System.Drawing.Color;
using HorizontalAlignment = Aspose.Pdf.HorizontalAlignment;
using VerticalAlignment = Aspose.Pdf.VerticalAlignment;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Watermark
{
    public sealed class AsposePdfWatermark : AsposePdfOverlay
    {
        #region Private & Protected Members
        private string _text;
        private Color _color;
        private float _size;
        private bool _disposed;
        #endregion

        #region Public Members
        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public Color Color
        {
            get => _color;
            set => _color = value;
        }

        public float Size
        {
            get => _size;
            set => _size = value;
        }
        #endregion

        #region Constructors
        public AsposePdfWatermark(PageFilter pageFilter, string text, Color color, float size) :
            base(pageFilter)
        {
            PageFilter = pageFilter;
            Text = text;
            Color = color;
            Size = size;
        }
        #endregion

        #region Public Method
        public override void Draw(Page page)
        {
            // draw text
            TextStamp textStamp = new TextStamp(Text)
            {
                XIndent = 100, YIndent = 100, RotateAngle = 45, VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            textStamp.TextState.Font = FontRepository.FindFont("Arial");
            textStamp.TextState.FontSize = Size;
            textStamp.TextState.FontStyle = FontStyles.Bold;
            textStamp.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color);
            // FromRgb above takes only the red, green and blue channels, so the alpha channel
            // becomes the stamp's opacity instead; for example, A = 128 gives 128 / 255 ≈ 0.50,
            // and A = 255 gives a fully opaque stamp.
            textStamp.Opacity = Color.A / 255f;
            // The stamp is built again on every call, so later changes to Text, Color or Size show
            // up on pages drawn afterwards.
            page.AddStamp(textStamp);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The class holds no disposable resources of its own; the _disposed flag only makes later
        /// calls do nothing.
        /// </summary>
        protected override void Dispose(bool safeToDispose)
        {
            if (!_disposed)
            {
                if (safeToDispose)
                {
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
