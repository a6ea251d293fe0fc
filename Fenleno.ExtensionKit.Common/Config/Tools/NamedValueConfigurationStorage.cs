/*
 * Implements configuration storage over a vault's named value storage. The vault, named value type
 * and namespace captured at construction are passed unchanged to every read and write, so each key
 * is resolved within that one namespace and type.
 */
using System;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.Common.Config.Tools
{
    public class NamedValueConfigurationStorage : IConfigurationStorage
    {
        private readonly Vault namedValueVault;
        private readonly MFNamedValueType namedValueType;
        private readonly string namedValueNamespace;

        public NamedValueConfigurationStorage(Vault vault, MFNamedValueType namedValueType, string @namespace)
        {
            this.namedValueVault = vault;
            this.namedValueType = namedValueType;
            this.namedValueNamespace = @namespace;
        }

        public String GetValue(string key)
        {
            return NamedValueStorageOperations.GetValueFromNVS(this.namedValueVault, key, this.namedValueNamespace, this.namedValueType);
        }

        public void SetValue(string key, string value)
        {
            NamedValueStorageOperations.SetValueToNVS(this.namedValueVault, key, value, this.namedValueNamespace, this.namedValueType);
        }
    }
}
