/*
 * Lower-cases each item with invariant culture rules, so the result does not depend on the
 * thread's culture. Null becomes an empty string, and the default separator is ", ".
 */
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Text
{
    public class ToLowerInvariant : TextFunction
    {
        public ToLowerInvariant (string separator = ", ") : base(separator)
        {
            
        }

        public override string Modify(string input)
        {
            return input?.ToLowerInvariant() ?? string.Empty;
        }
    }
}
