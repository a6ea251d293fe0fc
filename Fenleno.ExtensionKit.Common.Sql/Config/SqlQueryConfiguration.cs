/*
 * Describes one SQL command that is either inline SQL text with query parameters or a stored
 * procedure name with its parameters, chosen by QueryType. The editor's ShowWhen and HideWhen
 * expressions compare the sibling QueryType value with 'StoredProcedure', so only the fields for
 * the selected mode are visible. Values typed into the hidden pair stay stored but are not used.
 * The computed Query and Parameters members give callers the active pair, so callers never have to
 * branch on QueryType themselves.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    /// <summary>
    /// TimeoutSeconds starts at 30 in both the property initializer and the editor default, and the
    /// editor rejects negative values.
    /// </summary>
    [DataContract]
    public class SqlQueryConfiguration
    {
        /// <summary>
        /// Query type.
        /// </summary>
        [DataMember(Order = 1, Name = "QueryType")]
        [JsonConfEditorAttribute(IsRequired = false, DefaultValue = "Query", Label = "Query type", HelpText = @"Type of sql query that will be executed.")]
        public QueryType QueryType { get; set; }
        /// <summary>
        /// SQL query.
        /// </summary>
        [DataMember(Order = 3, Name = "Query")]
        [JsonConfEditor(TypeEditor = "placeholderText", Hidden = false, HideWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Query", HelpText = "SQL query.")]
        public string SqlQuery { get; set; }
        /// <summary>
        /// SQL stored procedure name
        /// </summary>
        [DataMember(Order = 3, Name = "StoredProcedureName")]
        [JsonConfEditor(TypeEditor = "placeholderText", Hidden = true, ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Stored procedure name", HelpText = "SQL stored procedure name.")]
        public string StoredProcedureName { get; set; }
        /// <summary>
        /// SQL stored procedure parameters.
        /// </summary>
        [DataMember(Order = 4, Name = "StoredProcedureParameters")]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Stored procedure parameters", HelpText = "SQL stored procedure parameters.")]
        public System.Collections.Generic.IEnumerable<SqlQueryParameter> StoredProcedureParameters { get; set; }
        /// <summary>
        /// SQL query parameters.
        /// </summary>
        [DataMember(Order = 4, Name = "QueryParameters")]
        [JsonConfEditor(Hidden = false, HideWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Query parameters", HelpText = "SQL query parameters.")]
        public System.Collections.Generic.IEnumerable<SqlQueryParameter> QueryParameters { get; set; }
        /// <summary>
        /// SQL command timeout.
        /// </summary>
        [DataMember(Order = 4, Name = "TimeoutSeconds")]
        [JsonConfIntegerEditor(IsRequired = false, DefaultValue = 30, Min = 0, Label = "Timeout (seconds)", HelpText = "Timeout in seconds.")]
        public int TimeoutSeconds { get; set; } = 30;

        /// <summary>
        /// Returns StoredProcedureParameters when QueryType is StoredProcedure and QueryParameters
        /// otherwise. It is marked IgnoreDataMember, so it is never saved. Unlike Query, it is not
        /// coalesced, so it can return null when the selected list was never set.
        /// </summary>
        [IgnoreDataMember]
        public System.Collections.Generic.IEnumerable<SqlQueryParameter> Parameters => this.QueryType == QueryType.StoredProcedure
                ? StoredProcedureParameters
                : QueryParameters;

        /// <summary>
        /// Uses the same switch as Parameters, but falls back to an empty string. For example, with
        /// QueryType StoredProcedure and StoredProcedureName null, it returns "" rather than null,
        /// so callers can test the length without a null check.
        /// </summary>
        [IgnoreDataMember]
        public string Query => this.QueryType == QueryType.StoredProcedure ? StoredProcedureName ?? "" : SqlQuery ?? "";
    }
}
