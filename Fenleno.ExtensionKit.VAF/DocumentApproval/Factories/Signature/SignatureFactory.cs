/*
 * Turns an M-Files object and a list of signature configurations into overlay objects for one
 * document backend. CreateSignatures fetches the object's latest version, then routes each
 * configuration by signature type and placement to one of the four abstract Create overloads a
 * subclass implements, collecting the results. CreateFile, also from the subclass, writes those
 * overlays onto a file, and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public abstract class SignatureFactory<O> : ISignatureFactory<O>, IFactory<O>
        where O : Overlay
    {
        public abstract void CreateFile(string sourceFile, string destFile, IEnumerable<O> overlays);

        public abstract O CreateSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter);

        public abstract O CreateSignatureText(string text, string placeholder, BorderConfig border);

        public abstract O CreateSignatureImage(Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter);

        public abstract O CreateSignatureImage(Stream image, double? maxWidth, double? maxHeight, string placeholder);

        /// <summary>
        /// Null collections and null entries are ignored, so the list from CreateSignatures, or any
        /// partly filled list, can be passed in directly.
        /// </summary>
        public void Dispose(IEnumerable<O> overlays)
        {
            if (overlays is null)
                return;

            foreach (var overlay in overlays)
            {
                if (overlay is null)
                    continue;
                overlay.Dispose();
            }
        }

        public IEnumerable<O> CreateSignatures(ObjID obj, Vault vault, IEnumerable<Fenleno.ExtensionKit.VAF.Config.DocumentApproval.SignatureConfig> configs)
        {
            // The ObjVerEx built from the latest version is what text placeholders are expanded
            // against and what object-based images are read from.
            var objVer = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            var objVerEx = new ObjVerEx(vault, objVer);
            var signatures = new List<O>();

            // A null configuration list gives an empty result instead of an exception.
            foreach (var config in configs ?? new Fenleno.ExtensionKit.VAF.Config.DocumentApproval.SignatureConfig[0])
            {
                try
                {
                    var signature = CreateSignature(objVerEx, config);
                    // Unknown signature types or placements come back as null and are left out of
                    // the result.
                    if (signature != null)
                        signatures.Add(signature);
                }
                catch (Exception ex)
                {
                    // One failing configuration, such as a placeholder request on PDFsharp or an
                    // invalid image config, is logged and skipped so the remaining signatures are
                    // still produced.
                    Serilog.Log.Warning(ex, "Signature could not be created and was skipped.");
                }
            }

            return signatures;
        }

        private O CreateSignature(ObjVerEx obj, Fenleno.ExtensionKit.VAF.Config.DocumentApproval.SignatureConfig sig)
        {
            switch (sig.SignatureType)
            {
                case SignatureType.Text: return CreateSignatureText(obj, sig);
                case SignatureType.Image: return CreateSignatureImage(obj, sig);
                default: return null;
            }
        }

        private O CreateSignatureImage(ObjVerEx obj, Fenleno.ExtensionKit.VAF.Config.DocumentApproval.SignatureConfig c)
        {
            // A config whose Image is not an ImageConfig reaches GetImage as null and throws,
            // which CreateSignatures logs.
            var image = GetImage(obj, c.Image as ImageConfig);
            switch (c.Placement)
            {
                case SignaturePlacement.Location:
                    return CreateSignatureImage(image, c.Image.MaxWidth, c.Image.MaxHeight, c.Location.Anchor, (float)c.Location.Offset.X, (float)c.Location.Offset.Y, c.OnPages);
                case SignaturePlacement.Placeholder:
                    return CreateSignatureImage(image, c.Image.MaxWidth, c.Image.MaxHeight, c.Placeholder);
                default: return null;
            }
        }

        private O CreateSignatureText(ObjVerEx objVerEx, Fenleno.ExtensionKit.VAF.Config.DocumentApproval.SignatureConfig c)
        {
            // Placeholders in the configured text are expanded against the object version; a null
            // template and a null expansion both end up as an empty string, so the overlay
            // constructors never receive null text.
            var text = objVerEx is null ? null : objVerEx.ExpandPlaceholderText(c.Text.Text ?? string.Empty, true);
            text = text ?? string.Empty;

            switch (c.Placement)
            {
                case SignaturePlacement.Location:
                    // The border is passed only when BorderDraw is set, otherwise null; offsets
                    // are narrowed from double to float.
                    return CreateSignatureText(text, c.Text.ColorRGBA, c.Text.Size, c.BorderDraw ? c.SignatureBorder : null, c.Location.Anchor, (float)c.Location.Offset.X, (float)c.Location.Offset.Y, c.OnPages);
                case SignaturePlacement.Placeholder:
                    return CreateSignatureText(text, c.Placeholder, c.BorderDraw ? c.SignatureBorder : null);
                default: return null;
            }
        }

        private static Stream GetImage(ObjVerEx obj, ImageConfig img)
        {
            if (img is null)
                throw new Exception("Invalid image config.");

            // FromExecutable reads a file from the configured path; FromObject looks up a file
            // through the object using the configured property and filename wildcards.
            switch (img.ImageType)
            {
                case ImageType.FromExecutable:
                    return FileHelpers.GetFile(img.Path);
                case ImageType.FromObject:
                    return ObjectHelpers.GetFile(obj, img.Property, img.FilenameWildcards);
                default:
                    throw new Exception("Invalid image config.");
            }
        }


    }
}
