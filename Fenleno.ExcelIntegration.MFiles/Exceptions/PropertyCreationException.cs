/*
 * Exception for failures while building a property value. The message carries the property
 * identifier and the offending value, and the usual constructor set is provided, including the one
 * needed for serialization.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.MultiserverMode;
using MFilesAPI;

namespace Fenleno.ExcelIntegration.MFiles.Exceptions
{
    [Serializable]
    public class PropertyCreationException : Exception
    {
        public PropertyCreationException()
        {
        }

        public PropertyCreationException(MFIdentifier property, object value) : base(
            string.Format("Error creating property: {0} with value {1}", property, value))
        {

        }

        public PropertyCreationException(MFIdentifier property, object value, Exception innerException) : base(
            string.Format("Error creating property: {0} with value {1}", property, value), innerException)
        {
        }

        /// <summary>
        /// Serialization constructor required by the [Serializable] pattern, so the exception can
        /// be rebuilt from serialized data.
        /// </summary>
        protected PropertyCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
