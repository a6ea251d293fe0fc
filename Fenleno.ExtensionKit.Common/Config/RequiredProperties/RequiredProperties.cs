using System;

using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration.Validation;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters;

namespace Fenleno.ExtensionKit.Common.Config.RequiredProperties
{
    /// <summary>
    /// 'Range' specific property is required for <see cref="ToMFilesActionRule"/> when <see cref="ToMFilesActionRule.ActionType"/> is set to <see cref="ActionType.Range"/>.
    /// </summary>
    public class RequiredIfActionTypeIsRange : IConditionalRequirement
    {
        /// <inheritdoc/>
        public string Description => $"'{nameof(ToMFilesActionRule.ActionType)}' is set to '{nameof(ActionType.Range)}'";

        /// <inheritdoc/>
        public string JsPath => $@".parent._children{{.key == '{nameof(ToMFilesActionRule.ActionType)}' && .value == '{nameof(ActionType.Range)}' }}";

        /// <inheritdoc/>
        public bool IsRequired(object conf)
        {
            // A null or non-ToMFilesActionRule conf gives null, which is not equal to Range, so
            // the field is not required.
            return (conf as ToMFilesActionRule)?.ActionType == ActionType.Range;
        }
    }

    /// <summary>
    /// Options for <see cref="Parameter{HttpParameterType}"/> apply to all parameters except functions.
    /// </summary>
    public class RequiredIfParameterTypeIsNotFunction : IConditionalRequirement
    {
        /// <inheritdoc/>
        public string Description => $"'Type' is not set to '{nameof(HttpParameterType.Function)}'";

        /// <inheritdoc/>
        public string JsPath => $@".parent._children{{.key == 'Type' && .value != '{nameof(HttpParameterType.Function)}' }}";

        /// <inheritdoc/>
        public bool IsRequired(object conf)
        {
            // A conf that is not this parameter type gives null, which differs from Function. The
            // field is then reported as required, the opposite of the Range rule's behaviour.
            return (conf as Parameter<HttpParameterType>)?.ParameterType !=
                   HttpParameterType.Function;
        }
    }
}
