/*
 * Gives a position on a PDF page as an Anchor from PdfHelpers plus an Offset point. The field
 * initializer and the editor DefaultValue both name BottomRight, so code-built and editor-built
 * settings agree. Offset starts as a new PointConfig instead of null.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class LocationConfig
    {
        private Anchor _anchor = Anchor.BottomRight;
        [DataMember(Name = "Anchor", Order = 1, IsRequired = false), JsonConfEditor(DefaultValue = Anchor.BottomRight, ClearOnCopy = false)]
        public Anchor Anchor
        {
            get
            {
                return _anchor;
            }
            set
            {
                _anchor = value;
            }
        }

        private PointConfig _offset = new PointConfig();
        [DataMember(Name = "Offset", Order = 2), JsonConfEditor(DefaultValue = null, IsRequired = false)]
        public PointConfig Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }
    }
}
