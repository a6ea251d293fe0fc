// Stand-in for MFiles.VAF.Placeholders.ClientPlaceholderCommand (continued): Chainable (Fenleno.ExtensionKit.Common SelfPlaceholder, Fenleno.ExtensionKit.Modules.EmbeddedDashboards EmbeddedDashboardsRule).
namespace MFiles.VAF.Placeholders
{
    public partial class ClientPlaceholderCommand
    {
        /// <summary>Whether further levels may follow this command in a placeholder path.</summary>
        public bool Chainable { get; set; } = true;
    }
}
