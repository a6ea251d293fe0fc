// Stand-in for the VAF's IExpansionContext.Clone (Fenleno.ExtensionKit.Common SelfPlaceholder, Fenleno.ExtensionKit.Modules.EmbeddedDashboards EmbeddedDashboardsRule).
using System;

namespace MFiles.VAF.Placeholders
{
    public static class ExpansionContextExtensions
    {
        /// <summary>A shallow copy of the context: same kind, same items.</summary>
        public static IExpansionContext Clone(this IExpansionContext context)
        {
            if (context == null) return null;
            IExpansionContext copy;
            try { copy = (IExpansionContext)Activator.CreateInstance(context.GetType()); }
            catch (MissingMethodException) { return context; }
            if (copy is System.Collections.IList list)
                foreach (var item in context) list.Add(item);
            return copy;
        }
    }
}
