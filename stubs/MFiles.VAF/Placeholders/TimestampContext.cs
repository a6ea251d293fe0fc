// Stand-in for MFiles.VAF.Placeholders.TimestampContext: timestamps produced by a placeholder level (Fenleno.ExtensionKit.Common CommonTimestampPlaceholderBase).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFiles.VAF.Placeholders
{
    /// <summary>Timestamps produced by a placeholder level (Fenleno.ExtensionKit.Common CommonTimestampPlaceholderBase).</summary>
    public partial class TimestampContext : List<DateTime>, IExpansionContext
    {
        public TimestampContext() { }
        public TimestampContext(IEnumerable<DateTime> items) : base(items ?? Enumerable.Empty<DateTime>()) { }
        public MFiles.VAF.Configuration.Placeholders.ExpansionContextType ContextType => MFiles.VAF.Configuration.Placeholders.ExpansionContextType.Time;
    }
}
