/*
 * Returns the property's value when it is an int and 0 otherwise, including when the source,
 * property, typed value or value is null.
 */
using Fenleno.ExtensionKit.Common.Placeholders;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    public static class PropertyHelpers
    {
        public static int GetDynamicValue(MFIdentifier propertyId, ObjVerEx source)
        {
            object datesAndTimeValue = source?.GetProperty(propertyId)?.TypedValue?.Value;

            if (datesAndTimeValue is int intValue)
                return intValue;

            return 0;
        }
    }
}
