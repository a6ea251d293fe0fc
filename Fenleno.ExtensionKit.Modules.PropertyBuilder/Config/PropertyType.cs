/*
 * Lists the value source types for rules; SQL is the only one.
 */
namespace Fenleno.ExtensionKit.Modules.PropertyBuilder.Config
{
    public enum PropertyType
    {
        SQL
    }
}
