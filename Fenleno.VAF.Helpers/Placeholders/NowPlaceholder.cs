using MFiles.VAF.Common;
using MFiles.VAF.Configuration.Placeholders;
using MFiles.VAF.Placeholders;
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Placeholders
{
    /// <summary>
    /// Placeholder command that expands a placeholder into the current server time (TimeZone.CurrentTimeZone).
    /// <code>
    /// "[NowPlaceholder]"
    /// </code>
    /// </summary>
    public class NowPlaceholder : PlaceholderCommandHandler
    {
        /// <inheritdoc />
        public override ExpansionContextType ContextType => ExpansionContextType.Date;

        /// <inheritdoc />
        public override ExpansionContextType[] AcceptsContextTypes => new[] { ExpansionContextType.None };

        /// <inheritdoc />
        protected override PlaceholderLevelType[] SupportedTypes => new[]
        {
            PlaceholderLevelType.Command
        };

        /// <inheritdoc />
        public override ExpandedLevel Expand(IExpansionContext context, ObjVerExReadCache cache)
        {
            // Create result 
            var result = new DateContext();
            // Add the current date
            var value = new TypedValue();
            // DateTime.Now is the server's local clock, so the expanded value follows the server
            // time zone and not the user's.
            value.SetValue(MFDataType.MFDatatypeTimestamp, DateTime.Now);
            // Exactly one timestamp is added, so the date context always holds a single value
            // whatever the incoming context.
            result.Add(value);
            
            // And expand result.
            return new ExpandedLevel(
                Level,                                  // Placeholder that was expanded
                context,                                // Old context
                result,                                 // New context
                null,                                   // No output -> merge to parent output
                null                                    // Issues
            );
        }

        /// <inheritdoc />
        protected override List<PlaceholderTemplateIssue> Initialize()
        {
            // Nothing to setup.
            return new List<PlaceholderTemplateIssue>();
        }
    }
 
}
