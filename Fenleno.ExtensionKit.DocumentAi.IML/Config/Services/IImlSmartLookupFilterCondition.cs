/*
 * A common read-only view of a smart lookup filter condition, implemented by both the Azure and
 * Foundry condition classes.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	public interface IImlSmartLookupFilterCondition
	{
		MFIdentifier PropertyDef { get; }
		MFConditionType Operator { get; }
		string ResponseFieldName { get; }
	}
}
