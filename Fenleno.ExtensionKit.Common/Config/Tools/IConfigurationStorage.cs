/*
 * Minimal contract for reading and writing string values by string key.
 */
namespace Fenleno.ExtensionKit.Common.Config.Tools
{
    public interface IConfigurationStorage
    {
        string GetValue(string key);

        void SetValue(string key, string value);
    }
}
