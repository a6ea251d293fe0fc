/*
 * Distinguishes the two shortcut kinds, Url and MfLink.
 */
namespace Fenleno.ExtensionKit.Common.Shortcuts
{
    public enum ShortcutType
    {
        Url,
        MfLink
    }
}
