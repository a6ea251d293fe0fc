namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Enums
{
	/// <summary>
	/// Email data/attachment save target.
	/// </summary>
	public enum EmailDataSaveTarget
	{
		/// <summary>
		/// Save to source object.
		/// </summary>
		Source = 0,
		/// <summary>
		/// Save to object found by vault search.
		/// </summary>
		VaultSearch = 1,
		/// <summary>
		/// Save as new object.
		/// </summary>
		NewObjects = 2
	}
}
