namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
	/// <summary>
	/// Selects which object, if any, supplies placeholder values for the configured folder.
	/// </summary>
	public enum FolderPathType
	{
		/// <summary>
		/// Folder path is static.
		/// </summary>
		Static,

		/// <summary>
		/// Folder path is dynamic from source object. The source object e.g. workflow parent object.
		/// </summary>
		DynamicFromSourceObject,

		/// <summary>
		/// Folder path is dynamic from object to export.
		/// </summary>
		DynamicFromObjectsToExport
	}
}
