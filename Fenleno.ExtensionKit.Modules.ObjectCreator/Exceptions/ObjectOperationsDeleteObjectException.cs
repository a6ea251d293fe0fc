/*
 * An exception for a failed delete action that can carry the DeleteObject rule that was being
 * applied. The constructors that take a rule but no message build one from its DeletionType.
 * GetObjectData writes that DeletionType into the serialized data alongside the base exception
 * state.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DeleteAction;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Exceptions
{
    [Serializable]
    public class ObjectOperationsDeleteObjectException : Exception
    {
        /// <summary>
        /// Stays null for the constructors that take no rule, and after deserialization, because
        /// the protected constructor does not restore it.
        /// </summary>
        private readonly DeleteObject _deleteObject = null;

        public ObjectOperationsDeleteObjectException()
        {
        }

        public ObjectOperationsDeleteObjectException(string message)
            : base(message)
        {
        }

        public ObjectOperationsDeleteObjectException(DeleteObject rule)
            : base(string.Format("Error deleting object of deletion type '{0}'.", rule?.DeletionType))
        {
            _deleteObject = rule;
        } 
        
        public ObjectOperationsDeleteObjectException(DeleteObject rule, string message)
            : base(message)
        {
            _deleteObject = rule;
        }

        public ObjectOperationsDeleteObjectException(DeleteObject rule, string message, Exception innerException)
            : base(message, innerException)
        {
            _deleteObject = rule;
        }
        protected ObjectOperationsDeleteObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The "DeletionType" entry is added even when no rule is held, with a null value. The
            // deserialization constructor never reads it back.
            info.AddValue("DeletionType", _deleteObject?.DeletionType); 
        }
    }
}
