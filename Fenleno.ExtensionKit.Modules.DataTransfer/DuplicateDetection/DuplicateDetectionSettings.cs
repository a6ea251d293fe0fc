/*
 * Builds a lookup of duplicate-detection settings keyed by object type ID from the import
 * configuration, then uses it to look for an existing original matching incoming properties. The
 * constructor copies the check flag and turns each rule with an object type into a setting.
 * GetOriginalOfDuplicate consults that dictionary and hands the search itself to the shared
 * DuplicateDetection helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection
{
    public class DuplicateDetectionSettings
    {
        private bool _check;
        private Dictionary<int, DuplicateDetectionSetting> _settings;

        public DuplicateDetectionSettings(Config.Import config)
        {
            if (ReferenceEquals(config, default))
                throw new ArgumentNullException(nameof(config), "Import not configured.");

            Check = config.CheckForDuplicates;

            Settings = new Dictionary<int, DuplicateDetectionSetting>();

            // A null rule list is treated as empty, and rules without an object type are skipped.
            foreach (var rule in config.DuplicateDetectionRules ?? Array.Empty<DuplicateDetectionRule>())
            {
                if (rule?.ObjType != null)
                {
                    // Null entries in UniqueProperties are dropped, and KeyProperties stays null
                    // when UniqueProperties is null; the Where/Select query is deferred and runs
                    // against the rule's list each time KeyProperties is enumerated.
                    var setting = new DuplicateDetectionSetting()
                    {
                        Behavior = rule.DuplicateBehavior,
                        ObjectType = rule.ObjType.ID,
                        KeyProperties = rule.UniqueProperties?.Where(p => p != null)?.Select(p => p.ID)
                    };
                    // Indexer assignment means a later rule for the same object type replaces an
                    // earlier one instead of throwing.
                    Settings[rule.ObjType.ID] = setting;
                }
            }
        }

        public bool Check
        {
            get => _check;
            set => _check = value;
        }

        public Dictionary<int, DuplicateDetectionSetting> Settings
        {
            get => _settings;
            set => _settings = value;
        }

        public ObjVerEx GetOriginalOfDuplicate(int typeId, MFPropertyValuesBuilder properties)
        {
            // Returns null when checking is off, Settings was set to null, or no rule covers
            // typeId, so callers see "not checked" and "no original found" the same way.
            if (!Check || Settings == default || !Settings.ContainsKey(typeId))
                return default;

            return Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection.DuplicateDetection.GetOriginal(properties, typeId, Settings[typeId]?.KeyProperties);
        }
    }
}
