/*
 * Exception for failures while reading a barcode; every constructor starts the message with the
 * fixed text "Error executing read barcode.".
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    [Serializable]
    public class ReadBarcodeException : Exception
    {
        #region Constructors
        public ReadBarcodeException() : base("Error executing read barcode.")
        { 
        }

        /// <summary>
        /// A caller's message comes after that text and a space, so "not found" becomes "Error
        /// executing read barcode. not found".
        /// </summary>
        public ReadBarcodeException(string message) : base("Error executing read barcode. " + message)
        {
        }

        public ReadBarcodeException(Exception innerException) : base("Error executing read barcode.", innerException)
        {
        }

        public ReadBarcodeException(string message, Exception innerException) : base(
            "Error executing read barcode. " + message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, to go with the [Serializable] attribute.
        /// </summary>
        protected ReadBarcodeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion
    }
}
