/*
 * Exception for a property identifier that cannot be resolved, naming the property in its message.
 * The usual constructor set is provided, including serialization support.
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
    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException()
        {
        }

        public PropertyNotFoundException(MFIdentifier property) : base(string.Format("Unrecognized property: {0}", property))
        {

        }

        public PropertyNotFoundException(MFIdentifier property, Exception innerException) : base(
            string.Format("Unrecognized property: {0}", property), innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that lets the [Serializable] exception be restored.
        /// </summary>
        protected PropertyNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
