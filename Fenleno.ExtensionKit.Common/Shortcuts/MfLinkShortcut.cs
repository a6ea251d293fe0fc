/*
 * Produces an M-Files link shortcut. Its content is the given URL returned unchanged, so the
 * stored text is just that URL, and its file extension is mflink.
 */
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.Common.Shortcuts
{
    public class MfLinkShortcut:
        Shortcut
    {
        public MfLinkShortcut(ObjVerEx obj) : 
            base(obj)
        {
        }

        public override string CreateShortcut(string mfUrl)
        {
            return mfUrl;
        }

        protected override string ShortcutFileExtension()
        {
            return "mflink";
        }
    }
}
