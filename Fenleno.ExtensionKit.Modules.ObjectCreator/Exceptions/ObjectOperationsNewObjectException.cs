/*
 * An exception for a failed new-object action that can carry the NewObject rule being applied. The
 * constructors that take a rule but no message build one from its object type and class.
 * GetObjectData adds those two values to the serialized data only when a rule is held.
 * Deserialization restores the base exception state but not the rule.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Exceptions
{
    [Serializable]
    public class ObjectOperationsNewObjectException : Exception
    {
        /// <summary>
        /// Stays null for the constructors without a rule and after deserialization, because the
        /// protected constructor does not set it.
        /// </summary>
        private readonly NewObject _newObject = null;

        public ObjectOperationsNewObjectException()
        {
        }

        public ObjectOperationsNewObjectException(string message)
            : base(message)
        {
        }

        public ObjectOperationsNewObjectException(NewObject rule)
            : base(string.Format("Error creating new object of type '{0}' and class '{1}'.", rule?.ObjType, rule?.Class))
        {
            _newObject = rule;
        } 
        
        public ObjectOperationsNewObjectException(NewObject rule, string message)
            : base(message)
        {
            _newObject = rule;
        }

        public ObjectOperationsNewObjectException(NewObject rule, string message, Exception innerException)
            : base(message, innerException)
        {
            _newObject = rule;
        }
        /// <summary>
        /// This constructor does not restore _newObject. Serializing a deserialized instance again
        /// therefore writes no "ObjType" or "ObjClass".
        /// </summary>
        protected ObjectOperationsNewObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // When a rule is present, stores the type and class as ints under "ObjType" and "ObjClass".
            if (_newObject != null)
            {
                // The null check above ensures the ?. yields a value here, so the int conversions
                // are never applied to null.
                info.AddValue("ObjType", (int)_newObject?.ObjType);
                info.AddValue("ObjClass", (int)_newObject?.Class);
            }
        }
    }
}
