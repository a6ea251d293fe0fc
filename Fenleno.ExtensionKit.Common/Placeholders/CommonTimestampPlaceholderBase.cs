/*
 * Base class for placeholder handlers that expand an event-level placeholder into a time value. A
 * subclass supplies the DateTime through GetValue, and Expand wraps it in a TimestampContext that
 * becomes the next expansion level. Handlers accept general expansion input and produce a Time
 * context.
 */
using System;
using MFiles.VAF.Configuration.Placeholders;
using MFiles.VAF.Placeholders;

namespace Fenleno.ExtensionKit.Common.Placeholders
{
    public abstract class CommonTimestampPlaceholderBase : PlaceholderCommandHandler
    {
        protected abstract DateTime GetValue();

        public override ExpansionContextType[] AcceptsContextTypes =>
            new[] { ExpansionContextType.GeneralExpansion };

        public override ExpansionContextType ContextType =>
            ExpansionContextType.Time;

        protected override PlaceholderLevelType[] SupportedTypes =>
            new[] { PlaceholderLevelType.Event };

        public override ExpandedLevel Expand(IExpansionContext input, ObjVerExReadCache cache)
        {
            var context = new TimestampContext();
            context.Add(GetValue());

            return new ExpandedLevel(Level, input, context, null, null);
        }
    }
}
