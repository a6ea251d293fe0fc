/*
 * Supplies the term names and subterm table used for this model's output terms. Terms carry
 * prefixes such as __LIST__, __DICT__ and __FILE__, and two of them end in a suffix. SubtermsDict
 * is keyed by those same suffixes, so "__LIST__Items__ITEMS__" lines up with Description and
 * Amount, and the dictionary term ending in __KEYS__ lines up with key1 and key2.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Mock
{
	public static class MockAzureModelTerms
	{
		/// <summary>
		/// These are expression-bodied and return literals, so the static initializers below can
		/// read them regardless of initialization order.
		/// </summary>
		private static string DictionarySuffix => "__KEYS__";
		private static string ItemsSuffix => "__ITEMS__";

		public static string[] Terms { get; } = new[]
		{
			$"{DocumentAi.Mock.MockConstants.StringLabel}",
			$"{DocumentAi.Mock.MockConstants.DateTimeLabel}",
			$"{DocumentAi.Mock.MockConstants.TimeLabel}",
			$"{DocumentAi.Mock.MockConstants.DoubleLabel}",
			$"{DocumentAi.Mock.MockConstants.LongLabel}",
			$"{DocumentAi.Mock.MockConstants.BooleanLabel}",
			$"__LIST__Items{ItemsSuffix}",
			$"__LIST__{DocumentAi.Mock.MockConstants.ListLabel}",
			$"__DICT__{DocumentAi.Mock.MockConstants.ObjectLabel}{DictionarySuffix}",
			"__CURRENCY__CurrencyValue",
			"__ADDRESS__AddressValue",
			"PhoneNumberValue",
			"SelectionMarkValue",
			"CountryRegionValue",
			"SignatureValue",
			"SelectionGroupValue",
			"__FILE__OcrPdf"
		};

		public static Dictionary<string, string[]> SubtermsDict { get; } = new Dictionary<string, string[]>()
		{
			{ DictionarySuffix, new string[] { "key1", "key2" } },
			{ ItemsSuffix, new string [] { "Description", "Amount"} }
		};
	}
}
