// Stand-in for MFiles.VAF.Placeholders.PlaceholderTextEx (continued): ExpandText(TemplateContext) (Fenleno.ExtensionKit.Modules.EmbeddedDashboards EmbeddedDashboardsRule).
namespace MFiles.VAF.Placeholders
{
    public partial class PlaceholderTextEx<TEnvironment>
    {
        /// <summary>Expands the template for the context's object (Fenleno.ExtensionKit.Modules.EmbeddedDashboards EmbeddedDashboardsRule passes a TemplateContext).</summary>
        public string ExpandText(TemplateContext context, PlaceholderTemplateSettings settings = null)
            => new TEnvironment().Expand(Template, context?.Object, settings).Text;
    }
}
