/*
 * Holds an alias string together with a System.Type in a mutable pair, set through the constructor
 * or the properties.
 */
using System;

namespace Fenleno.ExtensionKit.Common
{
    public class EnvironmentAliasAndType
    {
        private string alias;
        private Type type;

        public string Alias { get => alias; set => alias = value; }
        public Type Type { get => type; set => type = value; }

        public EnvironmentAliasAndType(string alias, Type type)
        {
            this.Alias = alias;
            this.Type = type;
        }
    }
}
