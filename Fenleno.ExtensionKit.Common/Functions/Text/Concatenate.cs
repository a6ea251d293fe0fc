/*
 * Joins text values with the separator and leaves each value unchanged, except that null becomes
 * an empty string.
 */
using MFilesAPI;
using NLog;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Text
{
	public class Concatenate : TextFunction
	{
		public Concatenate(string separator) : base(
			separator)
		{
		}

		public override string Modify(string input) {
			return input ?? string.Empty;
		}
	}
}
