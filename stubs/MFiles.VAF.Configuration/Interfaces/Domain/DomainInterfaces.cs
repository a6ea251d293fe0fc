// Stand-in for MFiles.VAF.Configuration.Interfaces.Domain: what a configuration domain offers to the
// admin client (its commands and its dashboard).
using System.Collections.Generic;
using MFiles.VAF.Configuration.AdminConfigurations;

namespace MFiles.VAF.Configuration.Interfaces.Domain
{
	/// <summary>Provides the custom commands of a domain.</summary>
	public interface IDomainCommandProvider
	{
		IEnumerable<CustomDomainCommand> GetCommands(IConfigurationRequestContext context);
	}

	/// <summary>Provides the dashboard (HTML) of a domain.</summary>
	public interface IDashboardContentProvider
	{
		string GetDashboardContent(IConfigurationRequestContext context);
	}
}
