// Stand-in for MFiles.VAF.Configuration.Domain: the status of a configuration domain shown on dashboards.
namespace MFiles.VAF.Configuration.Domain
{
	/// <summary>Status of a domain / dashboard panel.</summary>
	public enum DomainStatus
	{
		Undefined = 0,
		Enabled = 1,
		Disabled = 2,
		Warning = 3,
		Error = 4
	}
}
