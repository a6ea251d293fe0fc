namespace Fenleno.ExtensionKit.Modules.DataTransfer.Mapping
{
	/// <summary>
	/// Decides how metadata fields without a mapping are handled on import.
	/// </summary>
	public enum MappingBehavior
	{
		/// <summary>
		/// Import only fields that have a mapping set.
		/// </summary>
		KeepOnlyMappedProperties,

		/// <summary>
		/// Import all fields that are defined in a metadata file. Check if target object type and class
		/// having property definitions specified in the metadata file. All undefined property definitions
		/// in the target object type or class will be imported as calculated properties.
		/// </summary>
		KeepAllProperties
	}
}
