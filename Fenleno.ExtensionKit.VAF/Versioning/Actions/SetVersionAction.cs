/*
 * Sets the object's version property to a fixed configured value, returning an empty result when
 * the property already holds that value and a single property value otherwise.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public class SetVersionAction : BaseVersionAction<SetVersionActionConfig>
    {
        public SetVersionAction(SetVersionActionConfig config)
            : base(config)
        {
        }

        public override VersioningActionResult Execute(ObjVerEx obj)
        {
            while (obj != null)
            {
                if (this.Config == null)
                {
                    break;
                }

                if (!this.Config.VersionType.HasValue)
                {
                    return null;
                }

                VersionNumber versionNumber = new(this.Config.VersionType.Value, this.Config.VersionProperty);
                Common.Numbering.INumbering currentNumber = versionNumber.GetNumberFromObject(obj, this.Config.Format, this.Config.IntegerMin, this.Config.IntegerMax);
                // The configured value is parsed against the same object and property as the
                // current number, so both are compared in one form.
                Common.Numbering.INumbering configNumber = versionNumber.Get(obj, this.Config?.Value);

                // Equal values, including both being null, mean nothing to write; for example a
                // current value of 3 with a configured 3 returns a result with no modified
                // properties.
                if (currentNumber?.Value == configNumber?.Value)
                {
                    return new VersioningActionResult(null, null);
                }

                PropertyValue value = versionNumber.CreatePropertyValue(obj, configNumber);

                return new VersioningActionResult([value], null);
            }

            return null;
        }
    }
}
