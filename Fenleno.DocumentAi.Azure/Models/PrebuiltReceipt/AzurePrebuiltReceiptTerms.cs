/*
 * Lists the receipt field names as templates, along with the suffix-keyed subterms for its three
 * list fields, which AzurePrebuiltReceiptModel feeds to CreateOutputTerms. Address and currency
 * prefixes are left for the generic second pass.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltReceipt
{
    public static class AzurePrebuiltReceiptTerms
    {
        /// <summary>
        /// The list prefix is not an expansion key, so it stays in the expanded names. For example,
        /// "__LIST__Items__ITEMS__" yields "__LIST__Items" and "__LIST__Items.Amount".
        /// </summary>
        private const string ListPrefix = "__LIST__";

        /// <summary>
        /// Each suffix is appended to its list term and also used as that term's SubtermsDict key,
        /// so both uses must match exactly.
        /// </summary>
        public static string ItemsSuffix => "__ITEMS__";
        public static string PaymentsSuffix => "__PAYMENTS__";
        public static string TaxDetailsSuffix => "__TAX_DETAILS__";

        public static string[] PaymentsSubterms { get; } =
        {
           "IBAN",
           "SWIFT",
           "BankAccountNumber",
           "BPayBillerCode",
           "BPayReference"
        };

        public static string[] TaxDetailsSubterms { get; } =
        {
           "Amount",
           "Rate"
        };
        public static string[] ItemsSubterms { get; } =
        {
            "Amount",
            "Date",
            "Description",
            "Quantity",
            "ProductCode",
            "Tax",
            "TaxRate",
            "UnitPrice"
        };

        /// <summary>
        /// Example: "__LIST__Payments" plus its suffix yields "__LIST__Payments" and five dotted
        /// payment names. "__CURRENCY__Subtotal" yields "Subtotal" plus three currency entries.
        /// "Tip" carries no prefix and stays a single term.
        /// </summary>
        public static string[] Terms = new string[]
        {
            "MerchantName", "MerchantPhoneNumber", AzureTermsConstants.AddressPrefix + "MerchantAddress",
            AzureTermsConstants.CurrencyPrefix + "Total", "TransactionDate", "TransactionTime",
            AzureTermsConstants.CurrencyPrefix + "Subtotal",AzureTermsConstants.CurrencyPrefix + "TotalTax", "Tip",
            ListPrefix + "Items" + ItemsSuffix,
            "CountryRegion", "ReceiptType",
            ListPrefix + "Payments" + PaymentsSuffix,
            ListPrefix + "TaxDetails" + TaxDetailsSuffix
        };

        public static Dictionary<string, string[]> SubtermsDict { get; } = new()
        {
            { ItemsSuffix, ItemsSubterms },
            { PaymentsSuffix, PaymentsSubterms },
            { TaxDetailsSuffix, TaxDetailsSubterms }
        };
    }
}
