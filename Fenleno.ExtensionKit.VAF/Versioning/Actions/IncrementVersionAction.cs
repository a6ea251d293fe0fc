/*
 * Reads the version number from the object's configured property, raises it by the configured
 * step, and wraps the new value in a result for the caller to write.
 */
using System;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public class IncrementVersionAction : BaseVersionAction<IncrementVersionActionConfig>
    {
        public IncrementVersionAction(IncrementVersionActionConfig config)
            : base(config)
        { }

        public override VersioningActionResult Execute(ObjVerEx obj)
        {
            while (obj != null)
            {
                if (this.Config == null)
                {
                    break;
                }

                // A missing version type gives null, the same outcome as a null object or config,
                // so callers cannot tell these cases apart.
                if (!this.Config.VersionType.HasValue)
                {
                    return null;
                }

                VersionNumber versionNumber = new(this.Config.VersionType.Value, this.Config.VersionProperty);
                Common.Numbering.INumbering currentNumber = versionNumber.GetNumberFromObject(obj, this.Config.Format, this.Config.IntegerMin, this.Config.IntegerMax);

                try
                {
                    // The format and integer bounds passed when reading are the only limits here;
                    // the step is handed to Increment unchanged.
                    currentNumber?.Increment(this.Config?.VersionChangeStep);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Error incrementing version {0} by {1}.", currentNumber, this.Config?.VersionChangeStep), e);
                }

                // Falls back to the configured default only when no current number was read from
                // the object.
                currentNumber ??= this.Config?.DefaultValue;

                PropertyValue value = versionNumber.CreatePropertyValue(obj, currentNumber);

                return new VersioningActionResult([value], null);
            }

            return null;
        }
    }
}
