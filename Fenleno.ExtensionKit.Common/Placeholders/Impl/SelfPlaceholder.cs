/*
 * Placeholder handler whose level yields the incoming object context itself rather than text, and
 * which the client cannot chain further.
 */
using MFiles.VAF.Configuration.Placeholders;
using MFiles.VAF.Placeholders;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Placeholders.Impl
{
    public class SelfPlaceholder : PlaceholderCommandHandler
    {
        public override ExpansionContextType[] AcceptsContextTypes =>
            new ExpansionContextType[] { ExpansionContextType.ObjVerExReadCache };

        public override ExpansionContextType ContextType => ExpansionContextType.ObjectWithProperties;

        protected override PlaceholderLevelType[] SupportedTypes =>
            new PlaceholderLevelType[] { PlaceholderLevelType.Text };

        public override ExpandedLevel Expand(IExpansionContext input, ObjVerExReadCache cache)
        {
            // Clones the input and, if that clone is an ObjectContext, clones it again; any other
            // context becomes an empty ObjectContext, so the level never holds null.
            var result = (input.Clone() as ObjectContext)?.Clone() ?? new ObjectContext();
            return new ExpandedLevel(this.Level, input, result);
        }

        public override IEnumerable<ClientPlaceholderCommand> GetClientDefinitions(string commandName, string displayName)
        {
            foreach (var def in base.GetClientDefinitions(commandName, displayName))
            {
                // Turns off chaining on each client definition from the base before yielding it.
                def.Chainable = false;
                yield return def;
            }
        }
    }
}
