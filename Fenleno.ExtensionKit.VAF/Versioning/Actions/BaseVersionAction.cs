/*
 * Base for versioning actions: holds a typed number-versioning config, set by the constructor and
 * still replaceable through the public setter, and leaves Execute to each subclass.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public abstract class BaseVersionAction<T> : IVersioningAction
        where T : NumberVersioningActionConfig
    {
        private T _config;

        public T Config
        {
            get { return this._config; }
            set { this._config = value; }
        }

        protected BaseVersionAction(T config)
        {
            this.Config = config;
        }

        public abstract VersioningActionResult Execute(ObjVerEx obj);
    }
}
