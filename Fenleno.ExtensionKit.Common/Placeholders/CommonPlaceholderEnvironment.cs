/*
 * Extends the base placeholder environment with seven extra commands, each mapping a command name
 * and a display label to a handler type: NOW, TODAY, YEAR, LASTWEEK, LASTMONTH, LASTYEAR and SELF.
 * The base providers are fetched first and kept, so these additions come after them in the
 * returned collection.
 */
using MFiles.VAF.Placeholders;
using Fenleno.ExtensionKit.Common.Placeholders.Impl;

namespace Fenleno.ExtensionKit.Common.Placeholders
{
    public class CommonPlaceholderEnvironment : PlaceholderEnvironment
    {
        protected override CommandProviders GetCommandProviders(TemplateContext context)
        {
            var providers = base.GetCommandProviders(context);

            providers.AddRange(new IPlaceholderCommandProvider[]
            {
                new PlaceholderCommandProvider<NowPlaceholder>("NOW", "Now"),
                new PlaceholderCommandProvider<TodayPlaceholder>("TODAY", "Today"),
                new PlaceholderCommandProvider<YearPlaceholder>("YEAR", "Year"),
                new PlaceholderCommandProvider<LastWeekPlaceholder>("LASTWEEK", "Last week"),
                new PlaceholderCommandProvider<LastMonthPlaceholder>("LASTMONTH", "Last month"),
                new PlaceholderCommandProvider<LastYearPlaceholder>("LASTYEAR", "Last year"),
                new PlaceholderCommandProvider<SelfPlaceholder>("SELF", "Self"),
            });

            return providers;
        }
    }
}
