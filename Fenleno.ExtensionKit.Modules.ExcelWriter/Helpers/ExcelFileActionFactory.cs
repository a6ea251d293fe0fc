/*
 * Builds the file action that matches an action's settings type. RunActions uses it to create one
 * action per enabled config when running in SingleVersion mode.
 */
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Helpers
{
    public class ExcelFileActionFactory
    {
        /// <summary>
        /// Chooses the file action class from the runtime type of the settings. The target object
        /// comes from the action's own target.
        /// </summary>
        public static FileAction CreateAction(FileBasedRule rule, FileActionConfig action, ActionSettingsConfig settings, Config.Configuration config, 
            IEnumerable<string>? sourceFilenameWildcards = null, IEnumerable<string>? targetFilenameWildcards = null)
        {
            // Null settings match no type pattern and end up in the default branch, which throws.
            switch(settings)
            {
                case CellSettingsConfig settingCell:
                    // The target object is null when the action is not an
                    // ExcelWriterFileActionConfig, while MapMode is always read from the action.
                    return new CellFileAction((action as Config.ExcelWriterFileActionConfig)?.TargetObj, action.MapMode, targetFilenameWildcards, settingCell.Cell, sourceFilenameWildcards, config);
                case CopyContentSettingsConfig settingCopy:
                    return new CopyContentFileAction((action as Config.ExcelWriterFileActionConfig)?.TargetObj, action.MapMode, targetFilenameWildcards, settingCopy.CopyContent, sourceFilenameWildcards, config);
                default:
                    throw new ArgumentException("Unsupported action type", nameof(settings));
            }
        }
    }
}
