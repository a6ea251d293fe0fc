// The static value of a setter built from the vault alone (no source or target object),
// which Fenleno.ExtensionKit.Modules.DocumentAi (AiSuggestedProperties) and Fenleno.ExtensionKit.Modules.XmlProcessing (XMLProperties) call when there is no source object, in the
// manner of StaticPropertySetter.CreatePropertyValue(vault).
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    public partial class PropertySetter
    {
        /// <summary>
        /// The configured value of the property, resolved against the vault only; throws when the vault is missing or
        /// the property ID cannot be resolved.
        /// </summary>
        public PropertyValue CreateStaticPropertyValue(Vault vault)
        {
            if (vault == null)
                throw new System.Exception("Invalid vault reference.");

            if (Property == null || !Property.IsIDAvailable)
                throw new System.Exception($"Property {this.Property} not resolved.");

            return this.Value.CreateStaticPropertyValue(Property.ID, vault, true);
        }
    }
}
