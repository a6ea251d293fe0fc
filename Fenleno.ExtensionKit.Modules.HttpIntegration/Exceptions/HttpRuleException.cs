/*
 * Reports a failure in one HTTP integration rule, puts the rule's name in the message, and keeps
 * the rule so that its name can be written during serialization.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions
{
    [Serializable]
    public class HttpRuleException : Exception
    {
        private readonly HttpIntegrationRule rule;

        public HttpRuleException()
        { }

        /// <summary>
        /// The null-conditional rule?.Name means a null rule produces the message "Error executing
        /// rule ''." instead of throwing.
        /// </summary>
        public HttpRuleException(HttpIntegrationRule rule)
            : base($"Error executing rule '{rule?.Name}'.")
        {
            this.rule = rule;
        }

        public HttpRuleException(HttpIntegrationRule rule, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'.", innerException)
        {
            this.rule = rule;
        }

        /// <summary>
        /// This constructor does not read the Rule entry back, so after deserialization the rule
        /// field is null.
        /// </summary>
        protected HttpRuleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Only the rule's name is written under the key Rule, and it is null when no rule was
            // given.
            info.AddValue("Rule", rule?.Name);
        }
    }
}
