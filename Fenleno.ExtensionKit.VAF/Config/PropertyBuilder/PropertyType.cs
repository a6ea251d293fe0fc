/*
 * Property builder types; SQL is the only member.
 */
namespace Fenleno.ExtensionKit.VAF.Config.PropertyBuilder
{
    #region Enums

    public enum PropertyType
    {
        SQL = 0
    }
    #endregion Enums
}
