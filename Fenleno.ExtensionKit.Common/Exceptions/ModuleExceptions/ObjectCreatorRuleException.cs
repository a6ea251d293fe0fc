/*
 * Exception for a failure while running a CreateObjectRule. It keeps the rule and writes the
 * rule's name into every message built from one. When serialized, only that name is written, under
 * the key "Rule".
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;

namespace Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions
{
    [Serializable]
    public class ObjectCreatorRuleException : Exception
    {
        private readonly CreateObjectRule _rule;

        public ObjectCreatorRuleException() { }

        /// <summary>
        /// A null rule is accepted: the null-conditional access then inserts nothing between the
        /// quotes instead of throwing.
        /// </summary>
        public ObjectCreatorRuleException(CreateObjectRule rule) : base($"Error executing rule '{rule?.Name}'.")
        {
            _rule = rule;
        }

        public ObjectCreatorRuleException(CreateObjectRule rule, string message)
            : base($"Error executing rule '{rule?.Name}' {message}.")
        {
            _rule = rule;
        }

        public ObjectCreatorRuleException(CreateObjectRule rule, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'.", innerException)
        {
            _rule = rule;
        }

        /// <summary>
        /// The caller's message follows the fixed sentence and gets a closing period, so rule "X"
        /// with "Bad id" reads "Error executing rule 'X'. Bad id."
        /// </summary>
        public ObjectCreatorRuleException(CreateObjectRule rule, string message, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'. {message}.", innerException)
        {
            _rule = rule;
        }

        // Deserialization constructor
        protected ObjectCreatorRuleException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        // Serialization support
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call comes first, storing the standard exception fields before the rule
            // name is added.
            base.GetObjectData(info, context);

            // Only the name is stored, not the rule object; a null rule stores null.
            info.AddValue("Rule", _rule?.Name);
        }
    }
}
