/*
 * Lists a contract's field names. List-valued fields end in a suffix key, and SubtermsDict maps
 * that key to the field names of each item in the list.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltContract;

public static class AzurePrebuiltContractTerms
{
    private static string JurisdictionsSuffix => "__JURISDICTIONS__";
    
    private static string PartiesSuffix => "__PARTIES__";
    
    /// <summary>
    /// Each list term ends in its suffix constant, so it can be matched to its key in SubtermsDict.
    /// </summary>
    public static string[] Terms { get; } =
    {
        "Title", "ContractId", $"__LIST__Parties{PartiesSuffix}", "ExecutionDate", "EffectiveDate", "ExpirationDate",
        "ContractDuration", "RenewalDate", $"__LIST__Jurisdictions{JurisdictionsSuffix}"
    };

    private static string[] JurisdictionsSubterms { get; } =
    {
        "Clause", "Region"
    };

    private static string[] PartiesSubterms { get; } =
    {
        "Name", "__ADDRESS__Address", "ReferenceName", "Clause"
    };

    /// <summary>
    /// Declared after the subterm arrays because static initializers run in text order. If it were
    /// placed earlier, it would store null arrays.
    /// </summary>
    public static Dictionary<string, string[]> SubtermsDict { get; } = new()
    {
        { JurisdictionsSuffix, JurisdictionsSubterms }, { PartiesSuffix, PartiesSubterms }
    };
}
