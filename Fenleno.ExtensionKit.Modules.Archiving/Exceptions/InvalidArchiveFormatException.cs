/*
 * Exception raised when an archive format does not fit an archiving action.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Fenleno.ExtensionKit.Modules.Archiving.Exceptions
{
    [Serializable]
    public class InvalidArchiveFormatException : Exception
    {
        /// <summary>
        /// Takes any enum so both compress and decompress formats fit. For example, Tar with
        /// Decompress gives "Invalid archive format Tar for archiving action Decompress."
        /// </summary>
        public InvalidArchiveFormatException(Enum format, Enums.ArchivingActionType type)
            : base($"Invalid archive format {format} for archiving action {type}.") { }

        protected InvalidArchiveFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Adds no fields; it defers to the base and demands serialization-formatter permission.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
