/*
 * Groups ExtendedReportingRule items by using the shared RuleGroup type.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
	[DataContract]
	public class ExtendedReportingRuleGroup : RuleGroup<ExtendedReportingRule>
	{
	}
}
