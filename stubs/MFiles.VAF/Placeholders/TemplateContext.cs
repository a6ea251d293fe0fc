// Stand-in for MFiles.VAF.Placeholders.TemplateContext (continued): the context of one ObjVerEx (Fenleno.ExtensionKit.Common SelfPlaceholder, Fenleno.ExtensionKit.Modules.EmbeddedDashboards EmbeddedDashboardsRule).
namespace MFiles.VAF.Placeholders
{
    public partial class TemplateContext
    {
        /// <summary>The template context of one object (its vault and the object).</summary>
        public static explicit operator TemplateContext(MFiles.VAF.Common.ObjVerEx obj)
            => obj == null ? null : new TemplateContext { Vault = obj.Vault, Object = obj };
    }
}
