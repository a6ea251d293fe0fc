/*
 * Exception for a failure while building a property value. Its message carries the property id and
 * name, and it wraps the underlying error.
 */
using MFiles.VAF;


using MFiles.VAF.Configuration;
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
    [Serializable()]
    public class PropertyValueCreationException : System.Exception
    {
        public PropertyValueCreationException() : base() { }
        public PropertyValueCreationException(int id, string name, Exception innerException) : base(GetMessage(id, name), innerException) { }
        /// <summary>
        /// Deserialization constructor that matches the Serializable attribute on the class.
        /// </summary>
        protected PropertyValueCreationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// For example, id 1020 and name "Title" produce: Error creating value for property 1020
        /// (Title).
        /// </summary>
        private static string GetMessage(int id, string name) =>
            string.Format("Error creating value for property {0} ({1}).", id, name);
    }
}
