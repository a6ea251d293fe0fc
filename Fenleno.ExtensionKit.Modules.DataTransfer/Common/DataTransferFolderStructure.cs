namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
	/// <summary>
	/// Decides whether metadata file names need the identifier as a prefix.
	/// </summary>
	public enum DataTransferFolderStructure
	{
		/// <summary>
		/// Exported data are split into folders by an object identifier.
		/// </summary>
		Hierarchy,

		/// <summary>
		/// Exported data are put directly into the root folder.
		/// </summary>
		Flat
	}
}
