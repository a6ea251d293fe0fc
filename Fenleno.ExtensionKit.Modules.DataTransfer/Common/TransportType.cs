namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
	/// <summary>
	/// Selects the storage transport.
	/// </summary>
	public enum TransportType
	{
		/// <summary>
		/// Data transfer via network file share (e.g. UNC path).
		/// </summary>
		FileShare,

		/// <summary>
		/// Data transfer via SFTP.
		/// </summary>
		Sftp
	}
}
