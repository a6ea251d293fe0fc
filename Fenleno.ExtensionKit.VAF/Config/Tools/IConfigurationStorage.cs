/*
 * Plain string key-value storage, read and written one key at a time.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public interface IConfigurationStorage
    {
        string GetValue(string key);

        void SetValue(string key, string value);
    }
}
