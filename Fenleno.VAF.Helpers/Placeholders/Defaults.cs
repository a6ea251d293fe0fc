/*
 * Builds placeholder template settings from the default command providers and registers a
 * SelfPlaceholder command under the "." token.
 */
using MFiles.VAF.Placeholders;

namespace Fenleno.VAF.Helpers.Placeholders
{
    public static class Defaults
    {
        public static PlaceholderTemplateSettings DefaultPlaceholderTemplateSettings(bool hideMissingValues = true)
        {
            var settings = new PlaceholderTemplateSettings()
            {
                HideMissingValues = hideMissingValues,
                CommandProviders = CommandProviders.GetDefaultProviders()
            };
            
            // If the default provider list is null, the "." command is silently not added.
            settings.CommandProviders?.Add(new PlaceholderCommandProvider<SelfPlaceholder>("."));
            
            return settings;
        }
    }
}
