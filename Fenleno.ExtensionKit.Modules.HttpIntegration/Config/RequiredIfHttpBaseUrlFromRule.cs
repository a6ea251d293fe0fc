/*
 * Makes a config field required when BaseUrlSource is FromRule, the opposite of the
 * FromEnvironment requirement.
 */
using MFiles.VAF.Configuration.Validation;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    public class RequiredIfHttpBaseUrlFromRule : IConditionalRequirement
    {
		public string Description => "'BaseUrlSource' is set to 'FromRule'";

        public string JsPath => ".parent._children{ .key == 'BaseUrlSource' && (.value == 'FromRule' || !.value)}";

        public bool IsRequired(object conf)
        {
			// Any source other than FromEnvironment requires the field, matching JsPath, which
			// also accepts an empty BaseUrlSource.
			return conf is IHttpBaseUrlSourceSettings settings && settings.BaseUrlSource != Common.Config.SettingSource.FromEnvironment;
        }
    }
}
