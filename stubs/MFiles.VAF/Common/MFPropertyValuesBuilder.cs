// Stands in for MFiles.VAF.Common.MFPropertyValuesBuilder.Add(property, typed value) of the Vault Application
// Framework (called by Fenleno.ExtensionKit.Modules.VaultToVaultSync Actions/VaultToVaultActionBase.cs).
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class MFPropertyValuesBuilder
    {
        /// <summary>Sets (or replaces) the property's value with a copy of the given typed value.</summary>
        public MFPropertyValuesBuilder Add(int propertyDef, TypedValue value)
        {
            var pv = new PropertyValue { PropertyDef = propertyDef };
            if (value != null) pv.TypedValue = value.Clone();
            return Add(pv);
        }
    }
}
