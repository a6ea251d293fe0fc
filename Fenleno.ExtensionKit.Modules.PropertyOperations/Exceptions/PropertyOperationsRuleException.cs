/*
 * Defines a serializable exception for failures while executing a property operations rule,
 * keeping the failing rule and building the message from its name; a null rule gives an empty name
 * in the message.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Retry;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Exceptions
{
    /// <summary>
    /// Exception for errors conducted with rules execution or their configuration.
    /// </summary>
    [Serializable]
    public class PropertyOperationsRuleException : Exception
    {
        private readonly PropertyOperationsRule rule;

        public PropertyOperationsRuleException() { }

        public PropertyOperationsRuleException(PropertyOperationsRule rule) : base($"Error executing rule '{rule?.Name}'.")
        {
            this.rule = rule;
        }

        public PropertyOperationsRuleException(PropertyOperationsRule rule, Exception innerException) : base($"Error executing rule '{rule?.Name}'.", innerException)
        {
            this.rule = rule;
        }

        /// <summary>
        /// Does not read the rule back, so a deserialized instance has a null rule field.
        /// </summary>
        protected PropertyOperationsRuleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the rule's name is written, under the key Rule, and a null rule writes null.
            info.AddValue("Rule", rule?.Name);
        }
    }
}
