/*
 * Describes one SQL command as either a plain query or a stored procedure call, chosen by
 * QueryType. Each variant keeps its own text and parameter list in the configuration, and the
 * editor hides the set that does not apply. Parameters, Query and GetQuery then pick the matching
 * set at run time, so callers do not need to check the type themselves.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    public class SqlQueryConfiguration
    {
        /// <summary>
        /// The editor default is given as the string "Query" and stands for the QueryType member of
        /// that name.
        /// </summary>
        [DataMember(Order = 1, Name = "QueryType")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "Query", Label = "Query type", HelpText = "Type of sql query that will be executed.")]
        public QueryType QueryType { get; set; }

        [DataMember(Order = 3, Name = "Query")]
        [JsonConfEditor(Hidden = false, HideWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Query", HelpText = "SQL query.")]
        public EkPlaceholderText SqlQuery { get; set; }
        
        [DataMember(Order = 3, Name = "StoredProcedureName")]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Stored procedure name", HelpText = "SQL stored procedure name.")]
        public EkPlaceholderText StoredProcedureName { get; set; }

        [DataMember(Order = 4, Name = "StoredProcedureParameters")]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Stored procedure parameters", HelpText = "SQL stored procedure parameters.")]
        public IEnumerable<SqlQueryParameter> StoredProcedureParameters { get; set; }

        [DataMember(Order = 4, Name = "QueryParameters")]
        [JsonConfEditor(Hidden = false, HideWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Query parameters", HelpText = "SQL query parameters.")]
        public IEnumerable<SqlQueryParameter> QueryParameters { get; set; }

        /// <summary>
        /// Any QueryType other than Query, not only StoredProcedure, falls through to the stored
        /// procedure parameters.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<SqlQueryParameter> Parameters => QueryType == QueryType.Query ? QueryParameters : StoredProcedureParameters;

        /// <summary>
        /// Returns the selected text with its placeholders left unexpanded; GetQuery resolves them
        /// against an object.
        /// </summary>
        [IgnoreDataMember]
        public string Query => QueryType == QueryType.Query ? SqlQuery.ToRawText() : StoredProcedureName.ToRawText();

        /// <summary>
        /// Makes the same selection as Query, but expands placeholders against obj through
        /// ExpandTextSafe, so the result depends on that object's property values.
        /// </summary>
        public string GetQuery(ObjVerEx obj)
        {
			return QueryType == QueryType.Query ? SqlQuery.ExpandTextSafe(obj) : StoredProcedureName.ExpandTextSafe(obj);
        }
        
        /// <summary>
        /// Min = 0 allows zero. The initializer gives instances created in code the same 30 as the
        /// editor default.
        /// </summary>
        [DataMember(Order = 4, Name = "TimeoutSeconds")]
        [JsonConfIntegerEditor(IsRequired = false, DefaultValue = 30, Min = 0, Label = "Timeout (seconds)", HelpText = "Timeout in seconds.")]
        public int TimeoutSeconds { get; set; } = 30;
    }
}
