/*
 * Word-side overlay base whose constructor only stores the page filter, which defaults to
 * PageFilter.All.
 */
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base
{
    public abstract class WordOverlay : Overlay
    {
        protected WordOverlay(PageFilter pageFilter = PageFilter.All)
        {
            PageFilter = pageFilter;
        }
    }
}
