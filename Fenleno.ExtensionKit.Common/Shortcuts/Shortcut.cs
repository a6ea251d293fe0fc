/*
 * Abstract base for the shortcut kinds. It holds the object the shortcut points to and rejects
 * null at construction. Each subclass supplies the content text and the file extension, which a
 * title is joined to with a dot, e.g. "Report" becomes "Report.url".
 */
using System;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Shortcuts
{
    public enum ShortcutType
    {
        Url,
        MfLink
    }

    public abstract class Shortcut
    {
        protected abstract string ShortcutFileExtension();

        public abstract string CreateShortcut(string mfUrl);

        public ObjVerEx Object { get; protected set; }

        protected Shortcut(ObjVerEx obj)
        {
            Object = obj ?? throw new ArgumentNullException("obj");
        }

        private string ShortcutFilename(string title)
        {
            return title + "." + ShortcutFileExtension();
        }
    }
}
