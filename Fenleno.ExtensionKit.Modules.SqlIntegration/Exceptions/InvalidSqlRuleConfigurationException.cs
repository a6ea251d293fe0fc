/*
 * Signals that a SQL integration rule's configuration cannot be used. Each constructor that takes
 * a rule builds its message from the rule's Name and keeps the rule. When the exception is
 * serialized, GetObjectData writes that name under the key Rule.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;

namespace Fenleno.ExtensionKit.Modules.SqlIntegration.Exceptions
{
    [Serializable]
    public class InvalidSqlRuleConfigurationException : Exception
    {
        private readonly SqlIntegrationRule _rule;

        public InvalidSqlRuleConfigurationException()
        {
        }

        /// <summary>
        /// rule?.Name keeps a null rule from throwing here; the message then reads Error executing
        /// rule ''. Invalid configuration.
        /// </summary>
        public InvalidSqlRuleConfigurationException(SqlIntegrationRule rule)
            : base($"Error executing rule '{rule?.Name}'. Invalid configuration.")
        {
            _rule = rule;
        }

        /// <summary>
        /// The extra message follows a colon. For example, message "missing query" on rule Sync
        /// gives "Error executing rule 'Sync'. Invalid configuration: missing query".
        /// </summary>
        public InvalidSqlRuleConfigurationException(SqlIntegrationRule rule, string message)
            : base($"Error executing rule '{rule?.Name}'. Invalid configuration: {message}")
        {
            _rule = rule;
        }

        public InvalidSqlRuleConfigurationException(SqlIntegrationRule rule, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'. Invalid configuration.", innerException)
        {
            _rule = rule;
        }

        public InvalidSqlRuleConfigurationException(SqlIntegrationRule rule, string message, Exception innerException)
            : base($"Error executing rule '{rule?.Name}'. Invalid configuration: {message}", innerException)
        {
            _rule = rule;
        }

        protected InvalidSqlRuleConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Writes only the rule's Name, not the rule object, and writes null when no rule was
        /// given.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Rule", _rule?.Name);
        }
    }
}
