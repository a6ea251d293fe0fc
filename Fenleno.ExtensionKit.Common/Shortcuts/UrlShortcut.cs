/*
 * Builds the text of an Internet shortcut file with extension url. The text is an
 * [InternetShortcut] section followed by URL, IconFile and IconIndex lines, each ended by a line
 * break.
 */
using Fenleno.VAF.Helpers.Extensions;
using System.Text;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.Common.Shortcuts
{
    public class UrlShortcut :
        Shortcut
    {
        public string IconFile { get; set; }
        public int IconIndex { get; set; }

        public UrlShortcut(ObjVerEx obj) :
            base(obj)
        {
            // The icon defaults to a fixed favicon address with index 0. Callers may overwrite
            // both before calling CreateShortcut.
            IconFile = "https://www.microsoft.com/favicon.ico";
            IconIndex = 0;
        }

        public override string CreateShortcut(string mfUrl)
        {
            var sb = new StringBuilder();
            sb.AppendLine(@"[InternetShortcut]");
            sb.AppendLine($@"URL={mfUrl}");
            sb.AppendLine($@"IconFile={IconFile}");
            sb.AppendLine($@"IconIndex={IconIndex}");
            return sb.ToString();
        }

        protected override string ShortcutFileExtension()
        {
            return "url";
        }
    }
}
