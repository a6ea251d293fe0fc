using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    /// <summary>
    /// Base for spreadsheet file actions; adds the module configuration to the source and target
    /// wildcard handling of the common file action.
    /// </summary>
    public abstract class FileAction : Common.FileAction
    {
        public Configuration Config { get; }

        protected FileAction(IEnumerable<string> sourceFilenameWildcards, IEnumerable<string> targetFilenameWildcards, Configuration config) : base(sourceFilenameWildcards, targetFilenameWildcards)
        {
            // Null configuration is rejected at construction, so derived actions may read Config
            // without checking.
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }
    }
}
