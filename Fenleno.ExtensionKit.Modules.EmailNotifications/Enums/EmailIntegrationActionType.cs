namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Enums
{
	/// <summary>
	/// Email integration action type.
	/// </summary>
	public enum EmailIntegrationActionType
	{
		/// <summary>
		/// Send email action.
		/// </summary>
		SendEmail = 0,
		/// <summary>
		/// Process email objects action.
		/// </summary>
		ProcessEmailObjects = 1
	}
}
