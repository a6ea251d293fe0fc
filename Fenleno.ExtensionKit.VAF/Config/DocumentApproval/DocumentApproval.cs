/*
 * Settings for document approval actions: the anchor corner for a signature or watermark, which
 * pages get it, whether a signature is text or an image, whether it is placed by location or
 * placeholder, and which action a workflow state runs on the document.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.VAF.ExternalConfiguration;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    public enum Anchor
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        BottomLeft = 3,
        BottomCenter = 4,
        BottomRight = 5
    }

    public enum ImageType
    {
        FromPath = 0,
        FromObject = 1
    }

    public enum PageFilter
    {
        All = 0,
        Even = 1,
        Odd = 2,
        First = 3,
        Last = 4
    }

    public enum SignaturePlacement
    {
        Location = 0,
        Placeholder = 1
    }

    public enum SignatureType
    {
        Text = 0,
        Image = 1
    }

    public enum StateActionType
    {
        ConvertToPdf = 0,
        RestoreOriginal = 1,
        AddWatermark = 2,
        AddSignature = 3,
        RemoveWatermark = 4,
        RemoveSignature = 5
    };
}
