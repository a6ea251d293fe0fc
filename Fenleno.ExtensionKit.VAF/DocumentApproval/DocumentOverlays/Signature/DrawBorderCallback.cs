/*
 * Replace callback for Aspose.Words that gives each matched run a 1-point border in the configured
 * colour and text distance, then lets the replacement go ahead.
 */
using Aspose.Words;
using Aspose.Words.Replacing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    public class DrawBorderCallback : IReplacingCallback
    {
        private BorderConfig _border;

        public DrawBorderCallback(BorderConfig border)
        {
            _border = border;
        }
        ReplaceAction IReplacingCallback.Replacing(ReplacingArgs args)
        {
            // With a null border config the match is still replaced, just without any border
            // styling.
            if (_border != null)
            {
                var run = (Run)args.MatchNode;
                run.Font.Border.Color = _border.ColorRGBA;
                run.Font.Border.LineWidth = 1.0;
                run.Font.Border.DistanceFromText = _border.BorderOffset;
            }
            return ReplaceAction.Replace;
        }
    }
}
