namespace Fenleno.ExtensionKit.Common.Sql
{
    /// <summary>
    /// Holds one named, typed value for a query or stored procedure; Type is a free string and
    /// nothing here checks it against Value.
    /// </summary>
    public class SqlQueryParameter
    {
        /// <summary>
        /// Parameter name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Parameter type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Parameter value
        /// </summary>
        public object Value { get; set; }

        public SqlQueryParameter() { }

        /// <summary>
        /// Parameterless and full constructors both exist so the same type can be built by the
        /// serializer or directly in code.
        /// </summary>
        public SqlQueryParameter(string name, string type, object value)
        {
            Name = name;
            Value = value;
            Type = type;
        }
    }
}
