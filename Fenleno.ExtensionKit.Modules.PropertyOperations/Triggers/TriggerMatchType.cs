/*
 * Declares an enum of three match kinds; its default value, zero, is None.
 */
namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
    public enum TriggerMatchType
    {
        None = 0,
        Source = 1,
        Target = 2
    }
}
