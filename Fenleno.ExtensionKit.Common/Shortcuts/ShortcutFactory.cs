/*
 * Extension method that picks the shortcut subclass for a ShortcutType and passes the object
 * through. MfLink gives MfLinkShortcut and Url gives UrlShortcut. Any other enum value, such as an
 * integer cast to ShortcutType, throws ArgumentOutOfRangeException.
 */
using MFiles.VAF.Common;
using System;
using Fenleno.ExtensionKit.Common.Shortcuts;

namespace Fenleno.ExtensionKit.Common.Shortcuts
{
    public static class ShortcutFactory
    {
        public static Shortcut GetShortcut(this ObjVerEx obj, ShortcutType shortcutType)
        {
            switch (shortcutType)
            {
                case ShortcutType.MfLink:
                    return new MfLinkShortcut(obj);
                case ShortcutType.Url:
                    return new UrlShortcut(obj);
                default:
                    throw new ArgumentOutOfRangeException("shortcutType", shortcutType, null);
            }
        }
    }
}
