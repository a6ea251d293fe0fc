namespace Fenleno.ExtensionKit.VAF.Config.Http
{
	/// <summary>
	/// HTTP methods.
	/// </summary>
	public enum HttpMethod
	{
		/// <summary>
		/// HTTP GET.
		/// </summary>
		GET,
		/// <summary>
		/// HTTP POST.
		/// </summary>
		POST,
		/// <summary>
		/// HTTP PUT.
		/// </summary>
		PUT
	}
}
