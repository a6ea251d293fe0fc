using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Filter = Fenleno.ExtensionKit.Common.Config.Common.Filter;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	/// <summary>
	/// Search configuration for specifying email objects.
	/// </summary>
	[DataContract]
	public class EmailSpecifySearchConfiguration
	{
		/// <summary>
		/// Search sorting for retrieve results.
		/// </summary>
		[DataMember(Order = 3, Name = "SearchSort", IsRequired = false)]
		[JsonConfEditor(Label = "Search results sort", IsRequired = false,
			HelpText = "Defines how search results are sorted.")]
		public VaultSearchSort SearchSort { get; set; }

		/// <summary>
		/// Exclude source from search results.
		/// </summary>
		[DataMember(Order = 4, Name = "ExcludeSourceFromSearchResults", IsRequired = false)]
		[JsonConfEditor(Label = "Exclude source from search results", IsRequired = false, DefaultValue = false,
			HelpText = "Excludes the trigger source object from specify search results.")]
		public bool ExcludeSourceFromSearchResults { get; set; }


		/// <summary>
		/// Static vault search filters.
		/// </summary>
		[DataMember(Order = 1, Name = "StaticVaultSearchFilters", IsRequired = false)]
		[JsonConfEditor(ChildName = "Static search filter", Label = "Static search filters", IsRequired = false,
			HelpText = "Static vault search filters used to find email objects. Multiple filters are combined with OR. Conditions inside one filter are combined with AND.")]
		public IEnumerable<Filter> StaticVaultSearchFilters { get; set; } = new List<Filter>();

		/// <summary>
		/// Dynamic vault search filters.
		/// </summary>
		[DataMember(Order = 2, Name = "DynamicVaultSearchFilters", IsRequired = false)]
		[JsonConfEditor(ChildName = "Dynamic search filter", Label = "Dynamic search filters",
			IsRequired = false,
			HelpText = "Dynamic vault search filters resolved using the trigger source object.")]
		public IEnumerable<DynamicSearchConditions> DynamicVaultSearchFilters { get; set; } = new List<DynamicSearchConditions>();
	}
}
