/*
 * Defines the exception raised when the AddOrReplaceFile action fails. Every constructor puts a
 * fixed text in front of the message, so callers pass only the detail.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    [Serializable()]
    public class AddOrReplaceFileException : Exception
    {
        public AddOrReplaceFileException() : base("Error executing AddOrReplaceFile action.")
        {
        }

        /// <summary>
        /// The detail follows after one space. For example, "File missing." becomes "Error
        /// executing AddOrReplaceFile action. File missing."
        /// </summary>
        public AddOrReplaceFileException(string message) : base("Error executing AddOrReplaceFile action. " + message)
        {
        }

        public AddOrReplaceFileException(Exception innerException) : base("Error executing AddOrReplaceFile action.", innerException)
        {
        }

        public AddOrReplaceFileException(string message, Exception innerException) : base("Error executing AddOrReplaceFile action. " + message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization. The class adds no fields, so
        /// GetObjectData only hands off to the base.
        /// </summary>
        protected AddOrReplaceFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
