namespace Fenleno.ExtensionKit.Common.Bindings
{
    /// <summary>
    /// Declares InputBinding, a class with no members of its own.
    /// </summary>
    public class InputBinding
    {
    }
}
