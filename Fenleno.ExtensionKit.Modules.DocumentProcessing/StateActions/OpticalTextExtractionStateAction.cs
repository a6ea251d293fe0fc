using Aspose.Cells;
using Aspose.OCR;
using Aspose.Pdf.Text;
using Aspose.Words;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// Extracts text from any file (converted to PDF) at configured locations and adds it to a metadata property of the document.
    /// </summary>
    public class OpticalTextExtractionStateAction : StateAction
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public IEnumerable<OpticalTextExtractionConfig> TextExtractionConfig { get; }

        public OpticalTextExtractionStateAction(Impersonation impersonation, IEnumerable<OpticalTextExtractionConfig> textExtractionConfig, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            TextExtractionConfig = textExtractionConfig;
        }

        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues, ModifiedDocumentInfo docInfo)
        {
            // This is set again below, but it starts as an empty list so the early return on a
            // null file still gives callers a list.
            propertyValues = new List<PropertyValue>();
            createdFiles = null;
            newTitle = null;

            if (file == null)
                return null;

            // Convert non-PDF files to PDF document
            if (docInfo.Extension.ToLower() != "pdf")
            {
                file = ConvertToPdf(vault, obj, objFile, file, docInfo);
            }

            // Execute optical text extraction modification
            propertyValues = ExecuteOpticalTextExtraction(file, objFile, obj.ObjID, vault, TextExtractionConfig,docInfo)?.ToList() ?? new List<PropertyValue>();

            return file;
        }

        /// <summary>
        /// Executes the Optical Text Extraction.
        /// </summary>
        /// <param name="file">PDF file as a stream.</param>
        /// <param name="objFile">Processed object file.</param>
        /// <param name="obj">Object for which the text extraction is performed.</param>
        /// <param name="vault">Vault of the object.</param>
        /// <param name="configs">Extraction configurations.</param>
        /// <param name="docInfo">Information about the processed document.</param>
        /// <returns>Property values with the extracted texts.</returns>
        public IEnumerable<PropertyValue> ExecuteOpticalTextExtraction(Stream file, 
            ObjectFile objFile, 
            ObjID obj, Vault vault, 
            IEnumerable<OpticalTextExtractionConfig> 
            configs, 
            ModifiedDocumentInfo docInfo)
        {
            // Placeholders are expanded against the latest version of the object, not the version
            // passed in to the action.
            var objVer = vault.ObjectOperations.GetLatestObjVer(obj, true, false);
            var objectverEx = new ObjVerEx(vault, objVer);

            var results = new List<PropertyValue>();
            // A null config list is treated as empty. Each config is tried on its own, so one
            // failure is logged and the rest still run.
            foreach (var config in configs ?? new OpticalTextExtractionConfig[0])
            {
                try
                {
                    var propertyValue = TryExtractText(objectverEx, config, file);
                    if (propertyValue != null) results.Add(propertyValue);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Failed extracting text for object {ObjVerEx}.", objectverEx);
                }
            }

            return results;
        }

        /// <summary>
        /// Tries to extract text from a PDF file based on the provided configuration.
        /// </summary>
        /// <param name="pdfObj">Object for which the text extraction is performed.</param>
        /// <param name="config">Configuration that defines extraction behavior.</param>
        /// <param name="file">PDF file as a stream.</param>
        /// <returns>PropertyValue containing extracted text, or null when nothing is extracted.</returns>
        public PropertyValue TryExtractText(ObjVerEx obj, OpticalTextExtractionConfig config, Stream file)
        {
            PropertyValue propertyValue = null;
            Log.Debug("Extracting text from document..");

            // The same stream is opened again for each config. The Document is disposed at the
            // end, but the stream is not.
            using (Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(file))
            {
                switch (config.ExtractionTextLocationType)
                {
                    case ExtractionTextLocationType.Location:
                        {
                            return TryExtractFromLocation(pdfDoc, obj, config);
                        }
                    case ExtractionTextLocationType.AnchorText:
                        {
                            return TryExtractFromAnchorText(pdfDoc, obj, config);
                        }
                    default:
                        break;

                }
            }

            Log.Warn("Unsupported ExtractionTextLocationType or no match found.");
            return propertyValue;
        }

        /// <summary>
        /// Extracts text from a specified location in the PDF document pages.
        /// </summary>
        /// <param name="pdfDoc">PDF document.</param>
        /// <param name="obj">Object related to the text extraction.</param>
        /// <param name="config">Configuration for text extraction.</param>
        /// <returns>Property value with extracted text, or null.</returns>
        private PropertyValue TryExtractFromLocation(Aspose.Pdf.Document pdfDoc, ObjVerEx obj, OpticalTextExtractionConfig config)
        {
            PropertyValue propertyValue = null;
            int startPage = 0;
            switch (config.ExtractFromPages)
            {
                case PageFilter.First:
                    {
                        startPage = 1;
                        break;
                    }
                case PageFilter.Last:
                    {
                        // Page numbers start at 1, so the page count is also the number of the
                        // last page.
                        startPage = pdfDoc.Pages.Count;
                        break;
                    }
                case PageFilter.All:
                case PageFilter.Odd:
                case PageFilter.Even:
                    // These three filters scan pages in order and stop at the first page whose
                    // area has text.
                    return ExtractFromPages(pdfDoc, obj, config, ref propertyValue);
                default:
                    throw new OpticalTextExtractionException("Invalid value for ExtractFromPages in configuration.");
            }

            if (ExtractFromLocation(pdfDoc, startPage, obj, config, ref propertyValue))
                return propertyValue;

            Log.Warn("No text found using location extraction.");
            return null;
        }

        /// <summary>
        /// Iterates over document pages and extracts text from defined page filters.
        /// </summary>
        /// <param name="pdfDoc">PDF document.</param>
        /// <param name="obj">Object related to the text extraction.</param>
        /// <param name="config">Configuration.</param>
        /// <param name="propertyValue">Output property value.</param>
        /// <returns>Property value with extracted text, or null.</returns>
        private PropertyValue ExtractFromPages(Aspose.Pdf.Document pdfDoc, ObjVerEx obj, OpticalTextExtractionConfig config, ref PropertyValue propertyValue)
        {
            for (int i = 1; i <= pdfDoc.Pages.Count; i++)
            {
                // Page numbers start at 1, so for example Odd visits pages 1, 3 and 5, and Even
                // visits pages 2 and 4.
                if (config.ExtractFromPages == PageFilter.Odd && i % 2 == 0) continue;
                if (config.ExtractFromPages == PageFilter.Even && i % 2 != 0) continue;

                if (ExtractFromLocation(pdfDoc, i, obj, config, ref propertyValue))
                    return propertyValue;
            }

            Log.Warn("No text found using location extraction.");
            return null;
        }

        /// <summary>
        /// Performs text extraction from the configured area of a given page.
        /// </summary>
        /// <param name="pdfDoc">PDF document.</param>
        /// <param name="pageIndex">Page index to extract from.</param>
        /// <param name="obj">Target object.</param>
        /// <param name="config">Extraction configuration.</param>
        /// <param name="propertyValue">Output property value.</param>
        /// <returns>True if text successfully extracted.</returns>
        private bool ExtractFromLocation(Aspose.Pdf.Document pdfDoc, int pageIndex, ObjVerEx obj, OpticalTextExtractionConfig config, ref PropertyValue propertyValue)
        {
            try
            {
                // The area is given as X and Y plus width and height. For example, X 100, Y 700,
                // Width 200 and Height 50 becomes corners (100,700) and (300,750).
                Aspose.Pdf.Rectangle area = new Aspose.Pdf.Rectangle(
                    config.Location.X,
                    config.Location.Y,
                    config.Location.X + config.Location.Width,
                    config.Location.Y + config.Location.Height,
                    true);

                TextFragmentAbsorber absorber = new TextFragmentAbsorber
                {
                    TextSearchOptions = new TextSearchOptions(area)
                };

                pdfDoc.Pages[pageIndex].Accept(absorber);
                StringBuilder sb = new StringBuilder();

                foreach (TextFragment fragment in absorber.TextFragments)
                {
                    // Fragments are joined with single spaces, and the trailing space is trimmed
                    // off below.
                    sb.Append(fragment.Text + " ");
                }

                var text = sb.ToString().Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    propertyValue = CreatePropertyValue(obj, text, config.Property);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here and reported as no match, so one bad page does not stop
                // the other pages from being checked.
                Log.Error($"Error extracting from location on page {pageIndex}: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Extracts text after an anchor string found in the pages.
        /// </summary>
        /// <param name="pdfDoc">PDF document.</param>
        /// <param name="obj">Target object.</param>
        /// <param name="config">Configuration.</param>
        /// <returns>Property value containing the extracted text, or null when it is not found.</returns>
        private PropertyValue TryExtractFromAnchorText(Aspose.Pdf.Document pdfDoc, ObjVerEx obj, OpticalTextExtractionConfig config)
        {
            PropertyValue propertyValue = null;
            // Placeholders in the anchor are filled from the object's metadata before the search
            // starts.
            string anchorText = config.AnchorText.ExpandTextSafe(obj);

            for (int i = 1; i <= pdfDoc.Pages.Count; i++)
            {
                if (ExtractFromAnchor(pdfDoc, i, obj, config, anchorText, ref propertyValue))
                    return propertyValue;
            }

            Log.Warn("Anchor text {Anchor} not found on any page.", anchorText);
            return null;
        }

        /// <summary>
        /// Tries to extract text that follows an anchor on a page.
        /// </summary>
        /// <param name="pdfDoc">PDF document.</param>
        /// <param name="pageIndex">Current page index.</param>
        /// <param name="obj">Object context.</param>
        /// <param name="config">Extraction configuration.</param>
        /// <param name="anchorText">Anchor string to search.</param>
        /// <param name="propertyValue">Extracted property value output.</param>
        /// <returns>True if extraction succeeded.</returns>
        private bool ExtractFromAnchor(Aspose.Pdf.Document pdfDoc, int pageIndex, ObjVerEx obj, OpticalTextExtractionConfig config, string anchorText, ref PropertyValue propertyValue)
        {
            try
            {
                TextFragmentAbsorber anchorAbsorber = new TextFragmentAbsorber(anchorText);
                pdfDoc.Pages[pageIndex].Accept(anchorAbsorber);
                // Only the first match on a page is used. Later matches on the same page are
                // ignored.
                TextFragment anchorFragment = anchorAbsorber.TextFragments.FirstOrDefault();

                if (anchorFragment == null)
                    return false;

                // The search box starts at the anchor's right edge, ends at the page's right edge,
                // and covers only the anchor's own line height.
                double startX = anchorFragment.Rectangle.URX;
                double startY = anchorFragment.Rectangle.URY;
                double endX = pdfDoc.Pages[pageIndex].Rect.URX;
                double endY = anchorFragment.Rectangle.LLY;
                Aspose.Pdf.Rectangle area = new Aspose.Pdf.Rectangle(startX, endY, endX, startY, true);

                TextFragmentAbsorber absorber = new TextFragmentAbsorber
                {
                    TextSearchOptions = new TextSearchOptions(area)
                };

                pdfDoc.Pages[pageIndex].Accept(absorber);
                StringBuilder sb = new StringBuilder();

                foreach (TextFragment fragment in absorber.TextFragments)
                {
                    // Fragments are trimmed and joined with no separator, so words in separate
                    // fragments run together.
                    sb.Append(fragment.Text.TrimStart().TrimEnd());
                }

                var text = sb.ToString();

                if (!string.IsNullOrWhiteSpace(text))
                {
                    propertyValue = CreatePropertyValue(obj, text, config.Property);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error extracting from anchor on page {pageIndex}: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Constructs a PropertyValue based on a typed object value conversion.
        /// </summary>
        /// <param name="obj">Document object used for conversion context.</param>
        /// <param name="value">Extracted string value.</param>
        /// <param name="property">Target property to assign.</param>
        /// <returns>PropertyValue object with typed value.</returns>
        public PropertyValue CreatePropertyValue(ObjVerEx obj, string value, MFIdentifier property)
        {
            // If the property definition can't be found, the value is left null and the property
            // is cleared.
            var propDef = obj.Vault?.PropertyDefOperations?.GetPropertyDef((int)property);
            var typedValue = propDef != null
                ? ConvertFromNetType.ConvertTo(value, propDef.DataType, obj.Vault, normalizeWhitespaces: false, valueListID: propDef.ValueList)
                : null;

            return new PropertyValue
            {
                PropertyDef = (int)property,
                Value = typedValue
            };
        }

    }
}
