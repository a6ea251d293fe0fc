/*
 * Exception for a failed new-object creation, optionally carrying the NewObject definition
 * involved. The rule-only constructor builds its message from the definition's object type and
 * class. Null-conditional access keeps that message buildable even when the rule is null.
 * GetObjectData adds the type and class to the serialized data.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Exceptions
{
    [Serializable]
    public class ObjectCreatorNewObjectException : Exception
    {

        private readonly NewObject _rule;

        public ObjectCreatorNewObjectException()
        {
        }

        public ObjectCreatorNewObjectException(string message) : base(message)
        {
        }

        public ObjectCreatorNewObjectException(NewObject rule)
            : base($"Error creating new object of type '{rule?.ObjType}' and class '{rule?.Class}'.")
        {
            _rule = rule;
        }

        public ObjectCreatorNewObjectException(NewObject rule, string message) : base(message)
        {
            _rule = rule;
        }

        public ObjectCreatorNewObjectException(NewObject rule, string message, Exception innerException) : base(message,
            innerException)
        {
            _rule = rule;
        }

        protected ObjectCreatorNewObjectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [System.Security.Permissions.SecurityPermission(
             System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Checked before any AddValue, so a null info fails with ArgumentNullException rather
            // than a null reference.
            if (info == null) throw new ArgumentNullException(nameof(info));

            // With no stored rule, both entries are written as null.
            info.AddValue("ObjType", _rule?.ObjType);
            info.AddValue("ObjClass", _rule?.Class);

            base.GetObjectData(info, context);
        }
    }
}
