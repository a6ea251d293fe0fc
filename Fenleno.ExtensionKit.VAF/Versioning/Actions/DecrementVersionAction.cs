/*
 * Reads the version number from the object's configured property, lowers it by the configured
 * step, and returns the new value as the single property value to write.
 */
using System;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public class DecrementVersionAction : BaseVersionAction<DecrementVersionActionConfig>
    {
        public DecrementVersionAction(DecrementVersionActionConfig config)
            : base(config)
        { }

        public override VersioningActionResult Execute(ObjVerEx obj)
        {
            // The loop body always returns or breaks, so it runs at most once; a null object or a
            // null config both end in the final return of null.
            while (obj != null)
            {
                if (this.Config == null)
                {
                    break;
                }

                Common.Numbering.NumberingType? numberingType = this.Config.VersionType;
                if (!numberingType.HasValue)
                {
                    // Without a version type no number can be built, so the action yields no
                    // result at all.
                    return null;
                }

                VersionNumber? versionNumber = new(this.Config.VersionType.Value, this.Config.VersionProperty);
                Common.Numbering.INumbering? currentNumber = versionNumber.GetNumberFromObject(obj, this.Config.Format, this.Config.IntegerMin, this.Config.IntegerMax);

                try
                {
                    // When no number could be read the decrement is skipped and the configured
                    // default is used below; a failing decrement is rethrown with the number and
                    // step in the message.
                    currentNumber?.Decrement(this.Config?.VersionChangeStep);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Error decrementing version {0} by {1}.", currentNumber, this.Config?.VersionChangeStep), e);
                }

                // The default only replaces a missing number; a number that was decremented is
                // kept as is.
                currentNumber ??= this.Config?.DefaultValue;

                PropertyValue? value = versionNumber.CreatePropertyValue(obj, currentNumber);

                return new VersioningActionResult([value], null);
            }

            return null;
        }
    }
}
