using System;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Configuration;
using static Fenleno.VAF.Helpers.MFiles.MFilesAPIWrappers;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Versioning;
using Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Versioning
{
    /// <summary>
    /// Holds the numbering type and the property the version number is read from and written to.
    /// </summary>
    public class VersionNumber : Common.Numbering.BaseNumber
    {
        /// <summary>
        /// Throws when the configuration or its numbering type is missing, so an instance always
        /// has a numbering type.
        /// </summary>
        public VersionNumber(Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningConfig config) : base()
        {
            if (config?.NumberingType == null)
            {
                throw new Exception("Versioning not configured.");
            }

            this.NumberingType = config.NumberingType.Value;

            this.Property = config.Property;
        }

        public VersionNumber(Fenleno.ExtensionKit.VAF.Common.Numbering.NumberingType numberingType,
                             MFIdentifier property) : base()
        {
            NumberingType = numberingType;
            Property = property;
        }

        /// <summary>
        /// Returns null only when no configuration is given; an unset or unknown type throws.
        /// </summary>
        public INumbering Get(ObjVerEx obj, Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes.VersioningConfig config)
        {
            if (config != null)
            {
                /*
                 * The first check needs to be performed on the configuration.
                 * If the configured type is NewNumberingValueType.Numbered, then
                 * the next numbering is calculated from MFID configured on the VersioningConfiguration.
                 * If its value is NewNumberingValueType.Static, then a static value configured.
                 * If value not set, then an exception should be thrown.
                 */
                switch (config.Type)
                {
                    case Config.Versioning.NewNumberingValueType.Numbered:
                        // The next number is based on the highest value of this property across
                        // the vault, not on the object's own value, so numbering stays unique
                        // vault-wide.
                        INumbering max = config.GetMaxFromVault(obj, Property);
                        return config.Next(max, obj, Property);
                    case Config.Versioning.NewNumberingValueType.Static:
                        //Use the static config to called CalculateStaticVersion.
                        return config.CalculateStaticVersion();
                    // A null Type also lands here, so it is told apart from an out-of-range value
                    // only to give a clearer message.
                    default:
                        //If NewNumberingValueType has an invalid value (not on the enum range) or 
                        //value was not configured, then an exception should be thrown.
                        if (config.Type == null) throw new ArgumentOutOfRangeException("Type", "Numbering value type not set in configuration.");
                        throw new ArgumentOutOfRangeException("Type", "Invalid value of numbering value type set in configuration.");
                }
            }

            return null;
        }
    }
}
