/*
 * Base for overlays that insert content into a whole Aspose.Words Document, covering every page
 * unless another PageFilter is given.
 */
using Aspose.Words;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base
{
    public abstract class AsposeWordOverlay: WordOverlay
    {

        public abstract void Insert(Document document);

        protected AsposeWordOverlay(PageFilter pageFilter = PageFilter.All) : base(pageFilter)
        {

        }
    }
}
