/*
 * Integration settings: how arrays become text, whether a default is null or specified, where
 * dynamic parameters come from, which kind of M-Files value a result maps to, and whether
 * parameters are static or dynamic.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Integrations
{
    public enum ArrayToTextBehavior
    {
        Concatenate = 0,
        TakeFirst = 1,
        TakeLast = 2
    }

    public enum DefaultValueMode
    {
        Null = 0,
        Specify = 1
    }

    public enum DynamicParameterType
    {
        Expression = 0,
        Property = 1
    }

    public enum MFilesResultType
    {
        None = 0,
        SimpleValue = 1,
        ObjectID = 2,
        ObjectName = 3,
        ValueListItemID = 4,
        ValueListItemName = 5
    }

    public enum ParameterMode
    {
        Static = 0,
        Dynamic = 1
    }
}
