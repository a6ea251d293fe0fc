/*
 * Makes a config field required only when its sibling BaseUrlSource is FromEnvironment, checked
 * both in C# and through the editor's JsPath.
 */
using MFiles.VAF.Configuration.Validation;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    public class RequiredIfHttpBaseUrlFromEnvironment : IConditionalRequirement
    {
		public string Description => "'BaseUrlSource' is set to 'FromEnvironment'";

        public string JsPath => ".parent._children{ .key == 'BaseUrlSource' && .value == 'FromEnvironment' }";

        public bool IsRequired(object conf)
        {
			// Objects that do not implement IHttpBaseUrlSourceSettings never make the field
			// required.
			return conf is IHttpBaseUrlSourceSettings settings && settings.BaseUrlSource == Common.Config.SettingSource.FromEnvironment;
        }
    }
}
