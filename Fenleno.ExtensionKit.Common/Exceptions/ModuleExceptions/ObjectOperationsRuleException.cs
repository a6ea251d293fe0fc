/*
 * Defines the exception raised when a create-object rule fails, carrying the failing rule so its
 * name appears in the message and in serialized data. Constructors that take a rule build a
 * message prefixed with the rule name; the other constructors pass their arguments straight to
 * Exception.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;

namespace Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions
{
    [Serializable]
    public class ObjectOperationsRuleException : Exception
    {
        private readonly CreateObjectRule _rule;

        public ObjectOperationsRuleException()
        {
        }

        public ObjectOperationsRuleException(string message)
            : base(message)
        {
        }

        public ObjectOperationsRuleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Uses rule?.Name, so a null rule still builds a message, with nothing between the quotes.
        /// </summary>
        public ObjectOperationsRuleException(CreateObjectRule rule)
            : base($"Error executing rule '{rule?.Name}'.")
        {
            _rule = rule;
        }

        public ObjectOperationsRuleException(CreateObjectRule rule, string message)
            : base($"Error executing rule '{rule?.Name}' {message}.")
        {
            _rule = rule;
        }

        public ObjectOperationsRuleException(CreateObjectRule rule, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'.", innerException)
        {
            _rule = rule;
        }

        /// <summary>
        /// The caller's text follows the fixed prefix; for example, rule "Archive" with message "No
        /// file" gives "Error executing rule 'Archive'. No file.".
        /// </summary>
        public ObjectOperationsRuleException(CreateObjectRule rule, string message, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'. {message}.", innerException)
        {
            _rule = rule;
        }

        protected ObjectOperationsRuleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Only the rule's name is serialized, under the key "Rule", and a null rule stores
            // null.
            info.AddValue("Rule", _rule?.Name);
        }
    }
}
