/*
 * Builds a lookup of duplicate-detection rules, keyed by object type ID, from the new-object
 * configuration, and uses it to find an existing object that matches incoming property values. The
 * constructor copies the global check flag and turns each rule that names an object type into a
 * setting. GetOriginalOfDuplicate returns null unless checking is on and a setting exists for the
 * type; otherwise it hands the rule's key property IDs to GetOriginal.
 */
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateDetection
{
    public class DuplicateDetectionSettings
    {
        private bool check;
        private Dictionary<int, DuplicateDetectionSetting> settings;

        #region Constructors

        public DuplicateDetectionSettings(NewObject config)
        {
            #region Exception

            if (config == null)
                throw new ArgumentNullException(nameof(config), "New object creation not configured.");

            #endregion

            Check = config.CheckForDuplicates;
            Settings = new Dictionary<int, DuplicateDetectionSetting>();

            // A missing rule list counts as empty, and rules that are null or have no object type
            // are skipped.
            foreach (var setting in config.DuplicateDetectionRules ?? new DuplicateDetectionRule[] { })
            {
                if (setting?.ObjType != null)
                {
                    // Brand new class here to avoid easy default setting for duplicate behavior.
                    var newSetting = new DuplicateDetectionSetting()
                    {
                        Behavior = setting.DuplicateBehavior,
                        ObjectType = setting.ObjType.ID,
                        KeyProperties = setting.UniqueProperties?.Where(p => p != null).Select(p => p.ID)
                    };

                    // Assigning through the indexer instead of Add means a later rule for the same
                    // type replaces an earlier one instead of throwing.
                    Settings[setting.ObjType.ID] = newSetting;
                }
            }
        }
        #endregion

        #region Properties

        public bool Check
        {
            get
            {
                return check;
            }

            set
            {
                check = value;
            }
        }

        public Dictionary<int, DuplicateDetectionSetting> Settings
        {
            get
            {
                return settings;
            }

            set
            {
                settings = value;
            }
        }

        #endregion

        #region Methods

        public ObjVerEx GetOriginalOfDuplicate(Vault vault,
                                               int typeId,
                                               PropertyValues properties)
        {
            if (Check == false)
                return null;

            if (Settings == null)
                return null;

            if (!Settings.ContainsKey(typeId))
                return null;

            // KeyProperties may be null when the rule lists no unique properties, and it is a
            // deferred LINQ query that is re-run each time it is enumerated.
            return properties.GetOriginal(vault,
                                                  typeId,
                                                  Settings[typeId]?.KeyProperties);
        }

        #endregion
    }
}
