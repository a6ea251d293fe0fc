/*
 * Adapts IConfigurationStorage to the vault's named value storage, reading and writing each key as
 * a single string value within the named value type chosen at construction. Both calls pass null
 * for the remaining argument of the storage helpers.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public class NamedValueConfigurationStorage : IConfigurationStorage
    {
        private readonly Vault vault;
        private readonly MFNamedValueType namedValueType;

        public NamedValueConfigurationStorage(MFilesAPI.Vault vault, MFilesAPI.MFNamedValueType namedValueType)
        {
            this.vault = vault;
            this.namedValueType = namedValueType;
        }

        public string GetValue(string key)
        {
            return NamedValueStorageOperations.GetValueFromNVS(vault, key, null, namedValueType);
        }

        public void SetValue(string key, string value)
        {
            NamedValueStorageOperations.SetValueToNVS(vault, key, value, null, namedValueType);
        }
    }
}
