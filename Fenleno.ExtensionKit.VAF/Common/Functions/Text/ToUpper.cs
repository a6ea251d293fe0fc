/*
 * Upper-cases each item using the current culture's rules and turns null into an empty string.
 * Items are joined with ", " unless another separator is given.
 */
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Text
{
    public class ToUpper : TextFunction
    {
        public ToUpper (string separator = ", ") : base(separator)
        {
            
        }

        public override string Modify(string input)
        {
            return input?.ToUpper() ?? string.Empty;
        }
    }
}
