/*
 * Implements the Aspose.Words IBarcodeGenerator so that barcode fields are rendered as images with
 * Aspose.BarCode. Both interface methods share one path. The field's value, scaling factor and
 * barcode type are checked and normalised, and the type name is matched by reflection against the
 * EncodeTypes fields. The generated image is copied into a bitmap, while a missing value or an
 * unknown type gives a 1x1 placeholder instead of an exception.
 */
using System;
using System.Drawing;
using System.Reflection;
using Aspose.BarCode.Generation;
using Aspose.Words.Fields;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
	public class FieldBarcodeGenerator : IBarcodeGenerator
	{
		public Image GetBarcodeImage(BarcodeParameters parameters)
		{
		    return Generate(parameters);
		}

		/// <summary>
		/// Old-style barcode fields are rendered exactly like current ones.
		/// </summary>
		public Image GetOldBarcodeImage(BarcodeParameters parameters)
		{
		    return Generate(parameters);
		}

        private Image Generate(BarcodeParameters parameters)
        {
            if(parameters == null) return CreateEmptyImage();

		    var codeText = parameters.BarcodeValue ?? string.Empty;
		    if(string.IsNullOrWhiteSpace(codeText))
		    {
		        return CreateEmptyImage();
		    }

		    // The scaling factor becomes the X dimension in points, defaulting to 3 and clamped to
		    // 1..10: '15' gives 10, '0' gives 1, and an unparseable 'abc' keeps 3.
		    var dimension = 3;
		    if(parameters.ScalingFactor != null && int.TryParse(parameters.ScalingFactor, out var dim))
		    {
		        dimension = dim;
		    }
		    if(dimension < 1) dimension = 1;
		    if(dimension > 10) dimension = 10;

		    var encoding = ResolveEncodeType(parameters.BarcodeType);
            if(encoding == null)
            {
                return CreateEmptyImage();
            }

		    using(var generator = new BarcodeGenerator(encoding, codeText))
		    {
		        // Hides the human-readable text under the bars when the field asks not to display
		        // it.
		        if(!parameters.DisplayText)
		        {
		            generator.Parameters.Barcode.CodeTextParameters.Location = CodeLocation.None;
		        }
		        generator.Parameters.Barcode.XDimension.Point = dimension;
		        using(var barcode = generator.GenerateBarCodeImage())
		        {
		            // The generated image is disposed when its using block ends, so a new Bitmap
		            // copy is what reaches the caller.
		            return new Bitmap(barcode);
		        }
		    }
		}

		/// <summary>
		/// Smallest valid bitmap, so the field still receives an image when nothing can be drawn.
		/// </summary>
		private Image CreateEmptyImage()
		{
		    var bmp = new Bitmap(1, 1);
		    bmp.SetResolution(300, 300);
		    return bmp;
		}

		private BaseEncodeType ResolveEncodeType(string barcodeType)
		{
		    if(string.IsNullOrWhiteSpace(barcodeType))
		    {
		        return null;
		    }

		    // Trimmed and upper-cased, so ' code128 ' is compared as 'CODE128' against each public
		    // static field name of EncodeTypes, also upper-cased; the first match's value is
		    // returned and no match gives null.
		    var normalized = barcodeType.Trim().ToUpperInvariant();
		    var knownFields = typeof(EncodeTypes).GetFields(BindingFlags.Public | BindingFlags.Static);
		    foreach(var field in knownFields)
		    {
		        if(field.Name.ToUpperInvariant() == normalized)
		        {
		            return (BaseEncodeType)field.GetValue(null);
		        }
		    }

		    return null;
		}
	}
}
