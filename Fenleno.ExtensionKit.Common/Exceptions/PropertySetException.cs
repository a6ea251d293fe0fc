/*
 * Exception for failures while setting a property. It can keep the identifier of that property and
 * writes the property's ID into serialized data.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class PropertySetException : Exception
    {
        private readonly MFIdentifier _property;

        public PropertySetException() : base()
        {
        }

        /// <summary>
        /// This is the only constructor that reformats the message: "X" becomes "Error setting
        /// property. X.".
        /// </summary>
        public PropertySetException(string message)
            : base($"Error setting property. {message}.")
        {
        }

        /// <summary>
        /// The constructors that take a property keep the message unchanged and store the
        /// identifier, which is readonly afterwards.
        /// </summary>
        public PropertySetException(MFIdentifier property, string message)
            : base(message)
        {
            this._property = property;
        }

        public PropertySetException(MFIdentifier property, string message, Exception innerException)
            : base(message, innerException)
        {
            this._property = property;
        }

        protected PropertySetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored under "PropertyId"; the value is null when no property was given or when it
            // has no ID.
            info.AddValue("PropertyId", _property?.ID);
        }
    }
}
