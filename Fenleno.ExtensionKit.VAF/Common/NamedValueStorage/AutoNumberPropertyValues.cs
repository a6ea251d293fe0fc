/*
 * Holds a string-to-string map of filters that starts as an empty dictionary, so entries can be
 * added without creating one first.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Common.NamedValueStorage
{
    public class AutoNumberPropertyValues
    {
        public Dictionary<string, string> Filters { get => _filters; set => _filters = value; }

        private Dictionary<string, string> _filters = new Dictionary<string, string>();
    }
}
