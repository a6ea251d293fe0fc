/*
 * Stores the SQL settings of an integration on top of the shared IntegrationSettings: a connection
 * string, a query type, and either a free-text query or a stored procedure name with its
 * parameters. The JsonConfEditor HideWhen and ShowWhen expressions compare the sibling QueryType
 * value against 'StoredProcedure'. The editor uses them to show only the fields relevant to that
 * type. The Query property is not serialized; it works out which text to run from the other
 * settings.
 */
using System.Runtime.Serialization;

using Fenleno.ExtensionKit.VAF.Integrations.Common.Config;

using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Integrations.Sql.Config
{
	[DataContract]
	public class SqlSettings : IntegrationSettings
	{
		private ConnectionString _connectionString;
		private QueryType _queryType;
		private string _sqlQuery;
		private string _spName;
		private System.Collections.Generic.IEnumerable<StoredProcedureParameter> _spParameters;

		[DataMember( Order = 10, Name = "DatabaseConnectionString" )]
		[JsonConfEditor( IsRequired = true, Label = "Connection string", HelpText = "Database connection string." )]
		public ConnectionString ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}

		/// <summary>
		/// DefaultValue sets what the configuration editor offers when nothing is set.
		/// </summary>
		[DataMember( Order = 11, Name = "QueryType" )]
		[JsonConfEditor( IsRequired = false, DefaultValue = "Query", Label = "Query type", HelpText = "Type of sql query that will be executed." )]
		public QueryType QueryType
		{
			get
			{
				return _queryType;
			}
			set
			{
				_queryType = value;
			}
		}

		/// <summary>
		/// Hidden in the editor when QueryType is StoredProcedure, so a saved query may remain in
		/// the configuration but be ignored by Query.
		/// </summary>
		[DataMember( Order = 12, Name = "Query" )]
		[JsonConfEditor( TypeEditor = "placeholderText" , Hidden = false, HideWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Query", HelpText = "SQL query." )]
		public string SqlQuery
		{
			get
			{
				return _sqlQuery;
			}
			set
			{
				_sqlQuery = value;
			}
		}

		/// <summary>
		/// Starts hidden and is shown only when QueryType is StoredProcedure, mirroring SqlQuery's
		/// rule.
		/// </summary>
		[DataMember( Order = 12, Name = "StoredProcedureName" )]
		[JsonConfEditor( TypeEditor = "placeholderText" , Hidden = true, ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Stored procedure name", HelpText = "SQL stored procedure name." )]
		public string StoredProcedureName
		{
			get
			{
				return _spName;
			}
			set
			{
				_spName = value;
			}
		}

		/// <summary>
		/// Shown under the same StoredProcedure condition as the procedure name.
		/// </summary>
		[DataMember( Order = 13, Name = "StoredProcedureParameters" )]
		[JsonConfEditor( Hidden = true, ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }", IsRequired = false, Label = "Stored procedure parameters", HelpText = "SQL stored procedure parameters." )]
		public System.Collections.Generic.IEnumerable<StoredProcedureParameter> StoredProcedureParameters
		{
			get
			{
				return _spParameters;
			}
			set
			{
				_spParameters = value;
			}
		}

		/// <summary>
		/// Computed from QueryType, SqlQuery and StoredProcedureName, so it is never written to or
		/// read from the configuration.
		/// </summary>
		[IgnoreDataMember]
		public string Query
		{
			get
			{
                // Only StoredProcedure selects the procedure name; every other QueryType value
                // falls through to SqlQuery.
                switch (this.QueryType)
                {
                    case QueryType.StoredProcedure:
                        return StoredProcedureName ?? "";
                }

                // Null text becomes an empty string, so callers never receive null from Query.
                return SqlQuery ?? "";
			}
		}
	}
}
