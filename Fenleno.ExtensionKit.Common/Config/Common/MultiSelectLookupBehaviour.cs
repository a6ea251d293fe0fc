/*
 * Three modes for applying a multi-select lookup: overwrite, append or remove.
 */
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
	public enum MultiSelectLookupBehaviour
	{
		Overwrite,
		Append,
		Remove
	}
}
