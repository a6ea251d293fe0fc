// The empty-value mapping flag that Fenleno.ExtensionKit.Modules.DocumentAi (AiSuggestedProperties) and Fenleno.ExtensionKit.Modules.XmlProcessing (XMLProperties)
// copy from their property mappings (TryToMapEmptyValue) into the settings.
namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
	public partial class TypedValueObjectSettings
	{
		/// <summary>
		/// Object lookup mapped by object property: whether an empty value is still searched for (objects whose
		/// lookup property is empty).
		/// </summary>
		public bool TryToMapEmptyValue {get; set;}
	}
}
