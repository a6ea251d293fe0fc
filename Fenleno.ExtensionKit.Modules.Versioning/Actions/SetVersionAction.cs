/*
 * Computes a new version number for an object from the action's configuration and proposes it as a
 * property change only when it differs from the number the object already carries.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation;
using Fenleno.ExtensionKit.Common.Numbering;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.Versioning;

namespace Fenleno.ExtensionKit.Modules.Versioning.Actions
{
    public class SetVersionAction : BaseVersionAction<SetVersionActionConfig>
    {
        public SetVersionAction(SetVersionActionConfig config) : base(config)
        {
        }

        public override VersioningActionResult Execute(ObjVerEx obj)
        {
            // Returns null, not an empty result, when there is no object or no version type is
            // configured.
            if(obj is null)
            {
                return null;
            }

            NumberingType? versionType = this.Config?.VersionType;

            if(versionType is null)
            {
                return null;
            }

            VersionNumber vn = new VersionNumber((NumberingType)this.Config.VersionType, this.Config.VersionProperty);

            INumbering newVersionNumber = vn.GetNumberFromObject(obj, this.Config.Format, this.Config.IntegerMin, this.Config.IntegerMax);

            INumbering calculatedNewVersionNumber = vn.Get(obj, this.Config?.Value);

            // Equal values produce an empty result, so running the action again on an already
            // numbered object changes nothing.
            if(newVersionNumber?.Value == calculatedNewVersionNumber?.Value)
            {
                return new VersioningActionResult();
            }

            var result = vn.CreatePropertyValue(obj, calculatedNewVersionNumber);

            return new VersioningActionResult(new PropertyValue[] { result });
        }
    }
}
