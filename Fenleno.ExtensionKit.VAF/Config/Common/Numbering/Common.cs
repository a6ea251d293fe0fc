/*
 * Choices for numbering: what numbers are grouped by, and whether counting starts from a default
 * value or from the vault.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common.Numbering
{
    public enum GroupingType
    {
        Property = 0,
        PropertyCondition = 1,
        StatusField = 2,
        StatusFieldCondition = 3
    }

    public enum StartNumberingFrom
    {
        DefaultValue = 0,
        Vault = 1
    }
}
