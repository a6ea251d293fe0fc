using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
	public static class ResultCardinalityExtensions
	{
		/// <summary>
		/// Null input gives an empty list; a null or unknown cardinality keeps every item.
		/// </summary>
		public static List<string> ApplyResultCardinality(this IEnumerable<string> its, ResultCardinality? propResultCardinality)
		{

			List<string> results = its is null ? [] : its.ToList();
			results ??= [];
			// Single on ["a","b"] gives ["a"]; on an empty list it gives an empty list.
			return propResultCardinality is { } prc
					? prc switch { ResultCardinality.Single => results.Any() ? new List<string>() { results.FirstOrDefault() } : [], ResultCardinality.Array => results, _ => results, }
					: results;
		}
	}
}
