/*
 * Holds the generic address and currency prefixes and their subterm lists, which feed the second
 * expansion pass of AzurePrebuiltModel.CreateOutputTerms.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models
{
    public class AzureTermsConstants
    {
        public const string AddressPrefix = "__ADDRESS__";
        public const string CurrencyPrefix = "__CURRENCY__";

        private static readonly string[] AddressSubterms = new string[]
        {
            "City", "CityDistrict", "CountryRegion", "House", "HouseNumber", "Level", "PoBox", "PostalCode", "Road", "State", "StateDistrict", "StreetAddress", "Suburb"};

        private static readonly string[] CurrencySubterms = new string[]
        {
            "Amount", "CurrencySymbol", "CurrencyCode"
        };

        /// <summary>
        /// Keys are matched as substrings and removed. So "__ADDRESS__X" becomes "X" plus 13 dotted
        /// entries, and "__CURRENCY__X" becomes "X" plus 3.
        /// </summary>
        public static readonly Dictionary<string, string[]> SubtermsDict = new()
        {
            { AddressPrefix, AddressSubterms },
            { CurrencyPrefix, CurrencySubterms }
        };
    }
}
