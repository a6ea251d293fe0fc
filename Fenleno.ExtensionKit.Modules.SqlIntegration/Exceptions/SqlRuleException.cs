/*
 * Reports a general failure while running a SQL integration rule, in the same shape as
 * InvalidSqlRuleConfigurationException. Messages read Error executing rule '<Name>'. and
 * serialization writes the rule's name under the key Rule.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;

namespace Fenleno.ExtensionKit.Modules.SqlIntegration.Exceptions
{
    [Serializable]
    public class SqlRuleException : Exception
    {
        private readonly SqlIntegrationRule _rule;

        /// <summary>
        /// Leaves _rule null, so GetObjectData stores null under Rule.
        /// </summary>
        public SqlRuleException()
        {
        }

        /// <summary>
        /// A null rule gives the message Error executing rule ''. rather than throwing.
        /// </summary>
        public SqlRuleException(SqlIntegrationRule rule) : base($"Error executing rule '{rule?.Name}'.")
        {
            _rule = rule;
        }

        public SqlRuleException(SqlIntegrationRule rule, Exception innerException) : base(
            $"Error executing rule '{rule?.Name}'.", innerException)
        {
            _rule = rule;
        }

        protected SqlRuleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Rule", _rule?.Name);
        }
    }
}
