/*
 * Offers a static (0) or dynamic (1) choice, and inside this namespace the name Type refers to
 * this enum rather than System.Type.
 */
namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum Type
    {
        Static = 0,
        Dynamic = 1
    }
}
