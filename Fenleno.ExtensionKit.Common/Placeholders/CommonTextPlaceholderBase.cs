using MFiles.VAF.Configuration.Placeholders;
using MFiles.VAF.Placeholders;

namespace Fenleno.ExtensionKit.Common.Placeholders
{
    /// <summary>
    /// Base exposing methods common for custom text-based placeholders.
    /// </summary>
    public abstract class CommonTextPlaceholderBase : PlaceholderCommandHandler
    {
        /// <summary>
        /// Gets the text value represented by this placeholder.
        /// </summary>
        protected abstract string GetValue();

        /// <inheritdoc/>
        public override ExpansionContextType[] AcceptsContextTypes =>
            new ExpansionContextType[] { ExpansionContextType.ObjVerExReadCache };

        /// <summary>
        /// Produces a text context, so these placeholders cannot be chained into property lookups.
        /// </summary>
        public override ExpansionContextType ContextType => ExpansionContextType.Text;

        /// <inheritdoc/>
        protected override PlaceholderLevelType[] SupportedTypes =>
            new PlaceholderLevelType[] { PlaceholderLevelType.Text };

        /// <inheritdoc/>
        public override ExpandedLevel Expand(IExpansionContext input, ObjVerExReadCache cache)
        {
            // Each expansion calls GetValue again, so date values reflect the moment of expansion.
            var context = new TextContext();
            context.Add(this.GetValue());

            return new ExpandedLevel(this.Level, input, context);
        }
    }
}
