/*
 * Lists the invoice field names as templates, along with the suffix-keyed subterms that turn the
 * list fields into dotted names. The suffix keys are resolved in the model's first expansion pass.
 * The address and currency prefixes stay in place until the generic second pass.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltInvoice
{
    public static class AzurePrebuiltInvoiceTerms
    {
        /// <summary>
        /// Each suffix is both appended to its list term and used as that term's SubtermsDict key,
        /// so the two uses must stay equal string for string.
        /// </summary>
        public static string PaymentDetailSuffix => "__PAYMENT_DETAILS__";
        public static string TaxDetailsSuffix => "__TEX_DETAILS__";
        public static string PaidInFourInstallementsSuffix => "__FOUR_INSTALLEMENTS__";
        public static string ItemsSuffix => "__ITEMS__";

        /// <summary>
        /// This prefix is not a key in either map, so it survives both passes as part of the
        /// expanded names.
        /// </summary>
        private const string ListPrefix = "__LIST__";
        /// <summary>
        /// Example: "__LIST__TaxDetails" plus its suffix expands in the first pass to
        /// "__LIST__TaxDetails", "__LIST__TaxDetails.Amount" and "__LIST__TaxDetails.Rate".
        /// "__CURRENCY__AmountDue" passes the first pass unchanged and becomes "AmountDue" plus
        /// three currency entries in the second. Plain names such as "CustomerName" stay as they
        /// are.
        /// </summary>
        public static string[] Terms { get;} = new string[]
        {
            "CustomerName", "CustomerId", "PurchaseOrder", "InvoiceId",
            "InvoiceDate", "DueDate", "VendorName", AzureTermsConstants.AddressPrefix + "VendorAddress", "VendorAddressRecipient",
            AzureTermsConstants.AddressPrefix +"CustomerAddress", "CustomerAddressRecipient", AzureTermsConstants.AddressPrefix +"BillingAddress",
            "BillingAddressRecipient", AzureTermsConstants.AddressPrefix + "ShippingAddress", "ShippingAddressRecipient",
            AzureTermsConstants.CurrencyPrefix + "SubTotal", AzureTermsConstants.CurrencyPrefix + "TotalDiscount", AzureTermsConstants.CurrencyPrefix + "TotalTax",
            AzureTermsConstants.CurrencyPrefix + "InvoiceTotal",AzureTermsConstants.CurrencyPrefix + "AmountDue",AzureTermsConstants.CurrencyPrefix + "PreviousUnpaidBalance",
            AzureTermsConstants.AddressPrefix + "RemittanceAddress", "RemittanceAddressRecipient",
            AzureTermsConstants.AddressPrefix + "ServiceAddress", "ServiceAddressRecipient", "ServiceStartDate", "ServiceEndDate",
            "VendorTaxId", "CustomerTaxId", "PaymentTerm", "KVKNumber", "CurrencyCode", ListPrefix + "PaymentDetails" + PaymentDetailSuffix,
            ListPrefix + "TaxDetails" + TaxDetailsSuffix, ListPrefix + "PaidInFourInstallements" + PaidInFourInstallementsSuffix, ListPrefix + "Items" + ItemsSuffix
        };
        public static string[] PaymentDetailsSubterms { get; } = new string[]
        {
            "IBAN", "SWIFT", "BankAccountNumber", "BPayBillerCode", "BPayReference",
        };
        public static string[] TaxDetailsSubterms { get; } = new string[]
        {
            "Amount", "Rate"
        };

        public static string[] PaidInFourInstallementsSubterms { get; } = new string[]
        {
            "Amount", "DueDate"
        };

        public static string[] ItemsSubterms { get; } = new string[]
        {
            "Amount", "Date", "Description", "Quantity", "ProductCode", "Tax", "TaxRate", "UnitPrice"
        };

        /// <summary>
        /// Expansion takes only the first key found in a term, so any other suffix in the same term
        /// would stay unexpanded.
        /// </summary>
        public static Dictionary<string, string[]> SubtermsDict { get; } = new()
        {
            { PaymentDetailSuffix, PaymentDetailsSubterms },
            { TaxDetailsSuffix, TaxDetailsSubterms },
            { PaidInFourInstallementsSuffix, PaidInFourInstallementsSubterms },
            { ItemsSuffix, ItemsSubterms }
        };
    }
}
