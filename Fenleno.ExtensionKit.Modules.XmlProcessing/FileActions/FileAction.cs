/*
 * Module base class for XML file actions: it requires a non-null module Configuration, throwing
 * ArgumentNullException otherwise, and passes one wildcard list to both wildcard parameters of the
 * common base.
 */
namespace Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions
{
    using System;
    using System.Collections.Generic;
    using Fenleno.ExtensionKit.Modules.XmlProcessing.Config;

    public abstract partial class FileAction : Fenleno.ExtensionKit.Common.FileAction
    {
        public Configuration Config { get; }

        protected FileAction(IEnumerable<string> sourceFilenameWildcards, Configuration config) : base(sourceFilenameWildcards, sourceFilenameWildcards) =>
            Config = config ?? throw new ArgumentNullException(nameof(config));
    }
}
