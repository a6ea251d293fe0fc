/*
 * Turns a rule's action settings into the matching FileAction. The runtime type of the settings
 * object chooses one of eight action classes. Each class is given that settings object's list of
 * entries, the rule's filename wildcards and the module configuration. Settings of any other type
 * cause an ArgumentException, so a new settings class needs its own case here before rules can use
 * it.
 */
using System;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.WordWriter.FileActions;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Helpers
{
    public static class FileActionFactory
    {
        /// <summary>
        /// Returns a new action on each call. A null rule does not throw here; the action then
        /// receives null wildcards. The type pattern cases are tested from top to bottom, and the
        /// first match wins.
        /// </summary>
        public static FileAction CreateAction(FileBasedRule rule, FileActionConfig action, ActionSettingsConfig settings, WordWriter.Config.Configuration config)
        {
            switch (settings)
            {
                case InsertImageSettingsConfig insertImageSettingsConfig:
                    return new InsertImageFileAction(
                        insertImageSettingsConfig.InsertImages,
                        rule?.FilenameWildcards,
                        config);
                // The Excel sheet action reads the list exposed as InsertImages on
                // InsertExcelObjectSettingsConfig.
                case InsertExcelObjectSettingsConfig insertExcelSettingsConfig:
                    return new InsertExcelSheetAction(
                        insertExcelSettingsConfig.InsertImages,
                        rule?.FilenameWildcards,
                        config);
                case InsertMFilesValuesSettingsConfig insertMFilesValuesSettingsConfig:
                    return new InsertMFilesValuesAction(
                        insertMFilesValuesSettingsConfig.InsertMFilesValues,
                        rule?.FilenameWildcards,
                        config);
                case InsertTableSettingsConfig insertTableSettingsConfig:
                    return new InsertTableFileAction(
                        insertTableSettingsConfig.InsertTables,
                        rule?.FilenameWildcards,
                        config);
                case ReplaceHeaderFooterSettingsConfig replaceHeaderFooterSettingsConfig:
                    return new ReplaceHeaderFooterAction(
                        replaceHeaderFooterSettingsConfig.ReplaceHeaderFooter,
                        rule?.FilenameWildcards,
                        config);
                case UpdateStylesSettingsConfig updateStylesActionConfig:
                    return new UpdateStylesAction(
                        updateStylesActionConfig.UpdateStyles,
                        rule?.FilenameWildcards,
                        config
                    );
                case CopyContentFromBookmarkSettingsConfig copyContentFromBookmarkActionConfig:
                    return new CopyContentFromBookmarkAction(copyContentFromBookmarkActionConfig.CopyContentFromBookmarks, rule?.FilenameWildcards, config);
                case ApplyFullTemplateSettingsConfig applyFullTemplateActionConfig:
                    return new ApplyFullTemplateAction(applyFullTemplateActionConfig.ApplyFullTemplate, rule?.FilenameWildcards, config);
                // A null settings value matches no type pattern and also ends up here.
                default:
                    throw new ArgumentException("Unsupported action type", nameof(settings));
            }
        }
    }
}
