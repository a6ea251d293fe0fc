/*
 * Describes one bookmark copy: the template bookmark to read, where its content should go, and an
 * optional target bookmark, null by default, which the copy writer passes along with the
 * destination.
 */
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class CopyBookmarkContentConfig
    {
        public CopyBookmarkContentConfig(string templateBookmark, BookmarkContentDestination destination, string targetBookmark = null)
        {
            this.TemplateBookmark = templateBookmark;
            this.Destination = destination;
            this.TargetBookmark = targetBookmark;
        }


        public string TemplateBookmark { get; set; }
        public BookmarkContentDestination Destination { get; set; }
        public string TargetBookmark { get; set; }
    }
}
