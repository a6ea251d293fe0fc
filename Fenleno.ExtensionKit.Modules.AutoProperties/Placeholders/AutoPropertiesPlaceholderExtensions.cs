/*
 * Null-tolerant helpers for placeholder text bound to the auto-properties environment: one expands
 * the text against an object version, the other returns its unexpanded text.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Placeholders
{
    public static class AutoPropertiesPlaceholderExtensions
    {
        public static string ExpandAutoPropertyValue(this PlaceholderTextEx<AutoPropertiesPlaceholderEnvironment> value, ObjVerEx obj)
        {
            // Casting to object makes this a reference check that skips any overloaded equality
            // operator on the type.
            if ((object)value == null)
                return string.Empty;

            string placeholder = (string)value;

            if (string.IsNullOrWhiteSpace(placeholder))
                return string.Empty;

            // Without an object to resolve against, the raw placeholder text comes back
            // unexpanded.
            if ((object)obj == null)
                return placeholder;

            return value.ExpandText(obj);
        }

        public static string ToRawText(this PlaceholderTextEx<AutoPropertiesPlaceholderEnvironment> value)
        {
            if ((object)value == null)
                return string.Empty;

            return (string)value ?? string.Empty;
        }
    }
}
