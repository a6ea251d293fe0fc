/*
 * Exposes which source a settings object takes its HTTP base URL from.
 */
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    public interface IHttpBaseUrlSourceSettings
    {
        SettingSource BaseUrlSource { get; }
    }
}
