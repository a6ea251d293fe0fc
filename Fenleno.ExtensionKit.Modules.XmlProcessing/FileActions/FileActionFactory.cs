/*
 * Builds the concrete XML file action by matching the runtime type of the action settings:
 * remove-element settings give a RemoveElementAction and add-element settings give an
 * AddElementAction.
 */
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.ActionSettings;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions
{
    public static class FileActionFactory
    {
        public static FileAction CreateAction(
            FileBasedRule? rule,
            FileActionConfig action,
            ActionSettingsConfig? settings,
            Configuration config,
            IEnumerable<string>? filenameWildcards = null)
        {
            // The explicit argument wins, then the rule's wildcards, then ["*"]; e.g. with a null
            // argument and a null rule, every filename matches.
            IEnumerable<string> evaluatedWildcards = filenameWildcards ?? (rule?.FilenameWildcards) ?? ["*"];

            // Null settings and any unlisted settings type reach the discard arm and throw
            // ArgumentException.
            return settings switch
            {
                RemoveElementSettingsConfig removeElementSettings
                    => new RemoveElementAction(removeElementSettings.RemoveElement, evaluatedWildcards, config),
                AddElementSettingsConfig addElementSettings
                    => new AddElementAction(addElementSettings.AddElement, evaluatedWildcards, config),
                _ => throw new ArgumentException("Unsupported action type", nameof(settings))
            };
        }
    }
}
