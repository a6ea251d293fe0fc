/*
 * Exception that ties a failure to the DocumentAiRule being executed. Every constructor that takes
 * a rule prefixes the message with that rule's name.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Exceptions
{
    [Serializable]
    public class DocumentAiRuleException : Exception
    {
        private readonly DocumentAiRule _rule;
        
        public DocumentAiRuleException() {

        }

        public DocumentAiRuleException(DocumentAiRule rule) : base($"Error executing rule '{rule?.Name}'.") => _rule = rule;

        public DocumentAiRuleException(DocumentAiRule rule, Exception innerException) : base($"Error executing rule '{rule?.Name}'.", innerException) => _rule = rule;

        /// <summary>
        /// Example: rule 'Invoices' with message 'Lookup failed' gives "Error executing rule
        /// 'Invoices'. Lookup failed.". A null rule leaves the quotes empty.
        /// </summary>
        public DocumentAiRuleException(DocumentAiRule rule, string message, Exception innerException) :
            base($"Error executing rule '{rule?.Name}'. {message}.", innerException) => _rule = rule;

        protected DocumentAiRuleException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        /// <summary>
        /// Only the rule's name, not the rule object, is written, under the key Rule.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Rule", _rule?.Name);
        }
    }
}
