/*
 * Holds a numbering type and a target property so that a version value can be derived for an
 * object. It is built either from the module's versioning config, which must set a numbering type,
 * or directly from a type and a property. Get then chooses how to produce the value from the
 * config's value type: a fixed static value, or the next step after the vault's current maximum.
 */
using System;
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Numbering;
using ModuleVersioningConfig = Fenleno.ExtensionKit.Modules.Versioning.Config.VersioningConfig;
using Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Versioning;

namespace Fenleno.ExtensionKit.Modules.Versioning.Actions
{
    public class VersionNumber : BaseNumber
    {
        public VersionNumber(ModuleVersioningConfig config) : base()
        {
            // A null config or an unset numbering type throws here, so the cast below always has a
            // value.
            NumberingType? numberingType = config?.NumberingType ?? throw new Exception("Versioning not configured.");
            this.NumberingType = (NumberingType)config.NumberingType;
            this.Property = config.Property;
        }

        public VersionNumber(NumberingType numberingType, MFIdentifier property) : base()
        {
            this.NumberingType = numberingType;
            this.Property = property;
        }

        public INumbering Get(ObjVerEx obj, VersioningConfig config)
        {
            switch (config?.Type)
            {
                case NewNumberingValueType.Static:
                    return config.CalculateStaticVersion();
                case NewNumberingValueType.Numbered:
                {
                    // Numbered mode looks up the highest existing value of this property in the vault
                    // before stepping to the next.
                    var maxVersionNumber = config.GetMaxFromVault(obj, this.Property);
                    return config.Next(maxVersionNumber, obj, this.Property);
                }
                // A null config also lands here through the null-conditional, so it is reported as
                // a missing type rather than as a null reference.
                case null:
                    throw new ArgumentOutOfRangeException(nameof(VersioningConfig.Type), "Numbering value type not set in configuration.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(VersioningConfig.Type), "Invalid value of numbering value type set in configuration.");
            }
        }
    }
}
