/*
 * Lower-cases each item using the current culture's rules and turns null into an empty string.
 * Items are joined with ", " unless another separator is given.
 */
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Text
{
    public class ToLower : TextFunction
    {
        public ToLower (string separator = ", ") : base(separator)
        {
            
        }

        public override string Modify(string input)
        {
            return input?.ToLower() ?? string.Empty;
        }
    }
}
