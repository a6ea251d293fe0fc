/*
 * Fills a configuration dropdown with vault views by querying the vault through the request
 * context and turning each named view into an option that shows its name and ID and stores the ID
 * as text.
 */
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config.ButtonActions
{
    public class VaultViewsProvider : IStableValueOptionsProvider
    {
        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            var list = new List<ValueOption>();

            var views = context.Vault.ViewOperations.GetViews(MFilesAPI.MFViewCategory.MFViewCategoryNone, true, -1);
            foreach (MFilesAPI.View view in views)
            {
                // Views whose names are null, empty or whitespace are left out of the options.
                if (string.IsNullOrWhiteSpace(view.Name))
                {
                    continue;
                }

                // For a view named Inbox with ID 101, the label is "Inbox (ID: 101)" and the
                // stored value is "101".
                list.Add(new ValueOption
                {
                    Label = $"{view.Name} (ID: {view.ID})",
                    Value = view.ID.ToString()
                });
            }

            return list;
        }
    }
}
