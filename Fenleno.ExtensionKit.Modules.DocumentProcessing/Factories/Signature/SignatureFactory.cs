/*
 * Turns signature configurations into document overlays for an M-Files object. CreateSignatures
 * reads the latest object version once. It then sends each config, by signature type (text or
 * image) and by placement (anchor location or placeholder), to the abstract creation methods that
 * a format-specific subclass implements. A failure is logged per config and does not stop the
 * others. The caller passes the resulting overlays to CreateFile and releases them afterwards with
 * Dispose.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature
{
    public abstract class SignatureFactory<O> : ISignatureFactory<O>, IFactory<O> where O : Overlay
    {
        public abstract void CreateFile(string sourceFile, string destFile, IEnumerable<O> overlays);
        public abstract O CreateSignatureText(string text, System.Drawing.Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter);
        public abstract O CreateSignatureText(string text, System.Drawing.Color color, float size, string placeholder, BorderConfig border);
        public abstract O CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter);
        public abstract O CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, string placeholder);

        /// <summary>
        /// Releases each overlay once the file is written. A null list and null entries are
        /// ignored.
        /// </summary>
        public void Dispose(IEnumerable<O> overlays)
        {
            if (overlays is null)
                return;

            foreach (O overlay in overlays)
            {
                if (overlay is null)
                    continue;
                overlay.Dispose();
            }
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns only the overlays that were created. The list may be empty but is never null.
        /// </summary>
        public IEnumerable<O> CreateSignatures(ObjID obj, Vault vault, IEnumerable<SignatureConfig> configs)
        {
            // The latest version is read once and shared by all configs, so every placeholder
            // expands against the same version. Errors from this read are not caught and reach the
            // caller.
            ObjVer latestObjVer = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            ObjVerEx objEx = new ObjVerEx(vault, latestObjVer);
            var signatures = new List<O>();

            foreach (SignatureConfig sig in configs ?? new SignatureConfig[0])
            {
                // A failing config, such as an image that cannot be loaded, is logged as a warning
                // and skipped.
                try
                {
                    O signature = CreateSignature(objEx, sig);
                    // An unknown signature type or placement yields default(O), and this test
                    // drops such null results.
                    if (signature is object)
                        signatures.Add(signature);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Failed creating signature for object {ObjVerEx}.", objEx);
                    continue;
                }
            }

            return signatures;
        }

        private O CreateSignature(ObjVerEx obj, SignatureConfig sig)
        {
            switch (sig.SignatureType)
            {
                case SignatureType.Text:
                    return CreateSignatureText(obj, sig);
                case SignatureType.Image:
                    return CreateSignatureImage(obj, sig);
                default:
                    return default(O);
            }
        }

        /// <summary>
        /// The image stream is loaded before the placement is checked. MaxWidth and MaxHeight are
        /// passed as size limits, and for a location the offsets are narrowed to float.
        /// </summary>
        private O CreateSignatureImage(ObjVerEx obj, SignatureConfig c)
        {
            System.IO.Stream img = ImageHelpers.GetImage(obj, c.Resource);
            switch (c.Placement)
            {
                case SignaturePlacement.Location:
                    return CreateSignatureImage(img, c.Resource.MaxWidth, c.Resource.MaxHeight, c.Location.Anchor, (float)c.Location.Offset.X, (float)c.Location.Offset.Y, c.OnPages);
                case SignaturePlacement.Placeholder:
                    return CreateSignatureImage(img, c.Resource.MaxWidth, c.Resource.MaxHeight, c.Placeholder);
                default:
                    return default(O);
            }
        }
        private O CreateSignatureText(ObjVerEx objVerEx, SignatureConfig c)
        {
            // Placeholders in the configured text are expanded against the object version. A null
            // text, or a null expansion result, becomes an empty string rather than failing.
            string text = (objVerEx != null ? objVerEx.ExpandPlaceholderText(c.Text.Text ?? string.Empty) : null) ?? string.Empty;
            switch (c.Placement)
            {
                case SignaturePlacement.Location:
                    // With BorderDraw off, the border is passed as null, so the overlay gets no
                    // border config.
                    return CreateSignatureText(text, c.Text.ColorRGBA, c.Text.Size, c.BorderDraw ? c.SignatureBorder : null, c.Location.Anchor, (float)c.Location.Offset.X, (float)c.Location.Offset.Y, c.OnPages);
                case SignaturePlacement.Placeholder:
                    return CreateSignatureText(text, c.Text.ColorRGBA, c.Text.Size, c.Placeholder, c.BorderDraw ? c.SignatureBorder : null);
                default:
                    return default(O);
            }

        }
        private static System.IO.Stream GetImage(ObjVerEx obj, ImageConfig img)
        {
            if (img == null)
            {
                throw new Exception("Invalid image config.");
            }
            if (img.ResourceType != null)
            {
                switch (img.ResourceType.GetValueOrDefault())
                {
                    case ResourceSource.FromPath:
                        return FileHelpers.GetFile(obj.ExpandPlaceholderText(img.Path));
                    case ResourceSource.FromSourceObject:
                        return ObjectHelpers.GetFile(obj, img.Property, img.FilenameWildcards);
                    case ResourceSource.FromSearch:
                        var objs = SearchHelpers.Find(img.ResourceSearch, obj, img.SearchTimeout, true);
                        return ObjectHelpers.GetFile(objs?.FirstOrDefault(), img.Property, img.FilenameWildcards);
                }
            }
            throw new Exception("Invalid image config.");
        }
    }

    /// <summary>
    /// Narrows signature factories to Word overlays. D is only constrained to a reference type, and
    /// the class adds no members.
    /// </summary>
    public abstract class WordSignatureFactory<D, O> : SignatureFactory<O> 
        where D:class
        where O : AsposeWordOverlay
    {
    }
}
