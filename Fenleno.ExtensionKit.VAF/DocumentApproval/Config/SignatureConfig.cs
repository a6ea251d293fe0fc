/*
 * Describes a signature stamp on PDF pages. SignatureType selects the content: the editor shows
 * Image only for the Image type and hides Text in that case, so one of the two is visible at a
 * time. Location gives anchor and offset, and OnPages picks which pages receive the signature,
 * defaulting to the last. Image, Text and Location start as new instances, so none of them is null
 * on a freshly built object.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.DocumentApproval;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class SignatureConfig
    {
        /// <summary>
        /// No initializer, so a new instance holds the enum's zero value, while the editor offers
        /// Text as its default.
        /// </summary>
        private SignatureType _signatureType;
        [DataMember(Name = "SignatureType", Order = 0), JsonConfEditor(Label = "Signature type", IsRequired = false, DefaultValue = SignatureType.Text)]
        public SignatureType SignatureType
        {
            get
            {
                return _signatureType;
            }
            set
            {
                _signatureType = value;
            }
        }

        private ImageConfig _signatureImage = new ImageConfig();
        [DataMember(Name = "SignatureImage", Order = 1), JsonConfEditor(Label = "Image", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public ImageConfig Image
        {
            get
            {
                return _signatureImage;
            }
            set
            {
                _signatureImage = value;
            }
        }

        private TextConfig _signatureText = new TextConfig();
        [DataMember(Name = "SignatureText", Order = 2, IsRequired = false), JsonConfEditor(Label = "Text", IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public TextConfig Text
        {
            get
            {
                return _signatureText;
            }
            set
            {
                _signatureText = value;
            }
        }

        private LocationConfig _signatureLocation = new LocationConfig();
        /// <summary>
        /// Serialized under the key SignatureLocationOnpage, which differs from the property name
        /// Location.
        /// </summary>
        [DataMember(Name = "SignatureLocationOnpage", Order = 3, IsRequired = false), JsonConfEditor(Label = "Location on page", IsRequired = false, DefaultValue = null)]
        public LocationConfig Location
        {
            get
            {
                return _signatureLocation;
            }
            set
            {
                _signatureLocation = value;
            }
        }

        private PageFilter _pages = PageFilter.Last;
        /// <summary>
        /// DataMember Order jumps from 3 to 5. Only the relative order matters when serializing, so
        /// the gap changes nothing.
        /// </summary>
        [DataMember(Name = "AddToPages", Order = 5, IsRequired = false), JsonConfEditor(Label = "Add to pages", ClearOnCopy = false, DefaultValue = PageFilter.Last)]
        public PageFilter OnPages
        {
            get
            {
                return _pages;
            }
            set
            {
                _pages = value;
            }
        }
    }
}
