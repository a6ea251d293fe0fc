using MFiles.VAF.Common;
using MFiles.VAF.Configuration.Placeholders;
using MFiles.VAF.Placeholders;
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Placeholders
{
    /// <summary>
    /// Placeholder command that expands a placeholder into the current objects.
    /// <code>
    /// "[.]"
    /// </code>
    /// </summary>
    public class SelfPlaceholder : PlaceholderCommandHandler
    {
        /// <inheritdoc />
        public override ExpansionContextType ContextType =>
            ExpansionContextType.Object;

        /// <inheritdoc />
        public override ExpansionContextType[] AcceptsContextTypes =>
            new[] { ExpansionContextType.Object };

        /// <inheritdoc />
        protected override PlaceholderLevelType[] SupportedTypes => new[]
        {
            PlaceholderLevelType.Command
        };

        /// <inheritdoc />
        protected override List<PlaceholderTemplateIssue> Initialize()
        {
            // Nothing to setup.
            return new List<PlaceholderTemplateIssue>();
        }

        /// <inheritdoc />
        public override ExpandedLevel Expand(IExpansionContext context, ObjVerExReadCache cache)
        {
            // Create result 
            var result = new ObjectContext();
            // Add the a copy of the current object versions to the output.
            if (context is ObjectContext objectContext)
            {
                // Only an object context is copied; any other context type yields an empty object
                // context rather than an error.
                foreach (ObjVerEx ID in objectContext)
                    result.Add(ID);
            }

            // And expand result.
            return new ExpandedLevel(
                Level,                                  // Placeholder that was expanded
                context,                                // Old context
                result,                                 // New context
                null,                                   // No output -> merge to parent output
                null                                    // Issues
            );
        }
    }
 
}
