/*
 * Holds the settings for running SQL from an integration: a connection string, a choice between an
 * inline query and a stored procedure, and the parameters passed to that procedure. The derived
 * Query property returns whichever text QueryType selects, with null turned into an empty string.
 * Each StoredProcedureParameter stores one explicit value and one explicit default per value kind:
 * text, boolean, date, time, date-time, integer, float and object. The editor's ShowWhen
 * expressions display only the pair that matches the chosen DbType and mode, and GetValue routes
 * by the same DbType groups. FormatStringValue and ToString(ObjVerEx) both build on GetValue to
 * produce text.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Serilog;
using Fenleno.ExtensionKit.VAF.Config.Integrations;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;
using MFiles.VAF.Common;
using System.Data;
using System.Xml;
using Fenleno.VAF.Helpers.Utility;
using System.Collections;
using System.Data.SqlClient;
using Dapper;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Sql
{
    [DataContract]
    public class SqlSettings : IntegrationSettings
    {
        /// <summary>
        /// Starts null until a connection string is configured or deserialized.
        /// </summary>
        private ConnectionString PropertyValue_ConnectionString = null;

        [DataMember(Order = 10, Name = "DatabaseConnectionString")]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Connection string", 
            HelpText = "Database connection string. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]"
            )]
        public ConnectionString ConnectionString
        {
            get { return this.PropertyValue_ConnectionString; }
            set { this.PropertyValue_ConnectionString = value; }
        }


         private QueryType PropertyValue_QueryType = default(QueryType);

        /// <summary>
        /// DefaultValue is written as the JSON string "Query", which is the JsonValue of
        /// QueryType.Query. The field itself starts at default(QueryType), which is Query (0), so a
        /// new instance and the editor agree.
        /// </summary>
        [DataMember(Order = 11, Name = "QueryType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = "Query",
            Label = "Query type",
            HelpText = "Type of sql query that will be executed."
            )]
        public QueryType QueryType
        {
            get { return this.PropertyValue_QueryType; }
            set { this.PropertyValue_QueryType = value; }
        }


         private string PropertyValue_SqlQuery = default(string);

        /// <summary>
        /// Hidden only when QueryType is StoredProcedure, so it is visible for Query and also when
        /// the QueryType key is absent.
        /// </summary>
        [DataMember(Order = 12, Name = "Query")]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }",
            IsRequired = false,
            Label = "Query",
            HelpText = "SQL query."
            )]
        public string SqlQuery
        {
            get { return this.PropertyValue_SqlQuery; }
            set { this.PropertyValue_SqlQuery = value; }
        }


        private string PropertyValue_StoredProcedureName = default(string);

        /// <summary>
        /// Uses the inverse of SqlQuery's rule: hidden by default and shown only for
        /// StoredProcedure. So exactly one of the two text fields is visible for any given
        /// QueryType.
        /// </summary>
        [DataMember(Order = 12, Name = "StoredProcedureName")]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }",
            IsRequired = false,
            Label = "Stored procedure name",
            HelpText = "SQL stored procedure name."
            )]
        public string StoredProcedureName
        {
            get { return this.PropertyValue_StoredProcedureName; }
            set { this.PropertyValue_StoredProcedureName = value; }
        }

        /// <summary>
        /// Starts null. It is shown in the editor only for the StoredProcedure query type, like
        /// StoredProcedureName.
        /// </summary>
        private IEnumerable<StoredProcedureParameter> PropertyValue_StoredProcedureParameters = default(IEnumerable<StoredProcedureParameter>);

        [DataMember(Order = 13, Name = "StoredProcedureParameters")]
        [JsonConfEditor(
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryType' && .value == 'StoredProcedure' }",
            IsRequired = false,
            Label = "Stored procedure parameters",
            HelpText = "SQL stored procedure parameters."
            )]
        public IEnumerable<StoredProcedureParameter> StoredProcedureParameters
        {
            get { return this.PropertyValue_StoredProcedureParameters; }
            set { this.PropertyValue_StoredProcedureParameters = value; }
        }

        /// <summary>
        /// Not serialized and recomputed on each read. QueryType.Query returns SqlQuery, and every
        /// other value, StoredProcedure or an undefined number, returns StoredProcedureName. In
        /// both branches null becomes "". Example: QueryType = StoredProcedure with
        /// StoredProcedureName = null gives "", not null.
        /// </summary>
        [IgnoreDataMember]
        public String Query
        {
            get
            {
                switch (this.QueryType) {
                    case QueryType.Query:
                        return this.SqlQuery != null ? this.SqlQuery : "";
                    default:
                        return this.StoredProcedureName != null ? this.StoredProcedureName : "";
                }
            }
        }


    }

    /// <summary>
    /// JsonValue is the text stored in the configuration JSON, and it is what the HideWhen/ShowWhen
    /// expressions compare against, e.g. 'StoredProcedure'. Renaming it requires updating those
    /// expressions.
    /// </summary>
    public enum QueryType
    {
        [ItemLabel("Query", JsonValue = "Query")]
        Query = 0,
        [ItemLabel("Stored procedure", JsonValue = "StoredProcedure")]
        StoredProcedure = 1
    }

    /// <summary>
    /// NameMember makes the editor title each parameter entry by its Name. Values are stored per
    /// kind, and the editor and GetValue pick one kind from ParameterType.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class StoredProcedureParameter : Parameter<DbType>
    {
        private DbType PropertyValue_Type = default(DbType);
        /// <summary>
        /// Serialized under the key Type, which every ShowWhen expression in this class reads to
        /// decide which value field to show.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(
           Label = "Database type",
           HelpText = "Parameter database type.",
           IsRequired = true
        )]
        public override DbType ParameterType
        {
            get { return this.PropertyValue_Type; }
            set { this.PropertyValue_Type = value; }
        }

        private string PropertyValue_StringValue = default(string);

        /// <summary>
        /// Every explicit value member shares Order 10 and the label Value. Each one is shown only
        /// when Mode is not Dynamic and Type falls in its group, so a parameter shows a single
        /// Value field. This text group (String, AnsiString, the two fixed-length types, Guid, Xml)
        /// matches the first case block in GetValue.
        /// </summary>
        [DataMember(Order = 10, Name = "StringValue")]
        [TextEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && (" +
                    ".value == 'String' || .value == 'AnsiString' || .value == 'StringFixedLength' || " +
                    ".value == 'AnsiStringFixedLength' || .value == 'Guid' || .value == 'Xml'" +
                ") }" +
            " }"
        )]
        public override string StringValue
        {
            get { return this.PropertyValue_StringValue; }
            set { this.PropertyValue_StringValue = value; }
        }

        /// <summary>
        /// Initialized to "", unlike the other defaults, which start null; this matches the
        /// editor's DefaultValue of "".
        /// </summary>
        private string PropertyValue_DefaultStringValue = "";

        /// <summary>
        /// Every explicit default member shares Order 21. Each is shown only when Mode is Dynamic,
        /// DefaultValueMode is Specify, and Type falls in its group, so the editor offers a default
        /// only for dynamic parameters with a specified default.
        /// </summary>
        [DataMember(Order = 21, Name = "DefaultStringValue")]
        [TextEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            DefaultValue = "",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && (" +
                    ".value == 'String' || .value == 'AnsiString' || .value == 'StringFixedLength' || " +
                    ".value == 'AnsiStringFixedLength' || .value == 'Guid' || .value == 'Xml'" +
                ") }" +
            " }"
        )]
        public override string DefaultStringValue
        {
            get { return this.PropertyValue_DefaultStringValue; }
            set { this.PropertyValue_DefaultStringValue = value; }
        }

        private bool? PropertyValue_BooleanValue = default(bool?);

        /// <summary>
        /// Nullable, so an unset value is distinct from false. Shown only for the Boolean type.
        /// </summary>
        [DataMember(Order = 10, Name = "BooleanValue")]
        [JsonConfEditor(
          Label = "Value",
          HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && .value == 'Boolean' }" +
            " }"
        )]
        public override bool? BooleanValue
        {
            get { return this.PropertyValue_BooleanValue; }
            set { this.PropertyValue_BooleanValue = value; }
        }

        private bool? PropertyValue_DefaultBooleanValue = default(bool?);

        [DataMember(Order = 21, Name = "DefaultBooleanValue")]
        [JsonConfEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && .value == 'Boolean' }" +
            " }"
        )]
        public override bool? DefaultBooleanValue
        {
            get { return this.PropertyValue_DefaultBooleanValue; }
            set { this.PropertyValue_DefaultBooleanValue = value; }
        }

        // Date part of that date/time value or NULL for no value.
        private DateTime? PropertyValue_DateValue = default(DateTime?);

        /// <summary>
        /// Uses the date editor and is shown only for the Date type, matching the Date case that
        /// GetValue sends to GetDateValue.
        /// </summary>
        [DataMember(Order = 10, Name = "DateValue")]
        [JsonConfEditor(
          Label = "Value",
          HelpText = "Parameter value.",
          TypeEditor = "date",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && .value == 'Date' }" +
            " }"
        )]
        public override DateTime? DateValue
        {
            get { return this.PropertyValue_DateValue; }
            set { this.PropertyValue_DateValue = value; }
        }

        private DateTime? PropertyValue_DefaultDateValue = default(DateTime?);

        [DataMember(Order = 21, Name = "DefaultDateValue")]
        [JsonConfEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
          TypeEditor = "date",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && .value == 'Date' }" +
            " }"
        )]
        public override DateTime? DefaultDateValue
        {
            get { return this.PropertyValue_DefaultDateValue; }
            set { this.PropertyValue_DefaultDateValue = value; }
        }

        // Time part of that date/time value or NULL for no value.
        private TimeSpan? PropertyValue_TimeValue = default(TimeSpan?);

        /// <summary>
        /// A TimeSpan edited with the time editor, shown only for the Time type.
        /// </summary>
        [DataMember(Order = 10, Name = "TimeValue")]
        [JsonConfEditor(
          Label = "Value",
          HelpText = "Parameter value.",
          TypeEditor = "time",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && .value == 'Time' }" +
            " }"
        )]
        public override TimeSpan? TimeValue
        {
            get { return this.PropertyValue_TimeValue; }
            set { this.PropertyValue_TimeValue = value; }
        }

        private TimeSpan? PropertyValue_DefaultTimeValue = default(TimeSpan?);

        [DataMember(Order = 21, Name = "DefaultTimeValue")]
        [JsonConfEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
          TypeEditor = "time",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && .value == 'Time' }" +
            " }"
        )]
        public override TimeSpan? DefaultTimeValue
        {
            get { return this.PropertyValue_DefaultTimeValue; }
            set { this.PropertyValue_DefaultTimeValue = value; }
        }

        private DateTime? PropertyValue_DateTimeValue = default(DateTime?);

        /// <summary>
        /// One DateTime? field serves the DateTime, DateTime2 and DateTimeOffset types, the same
        /// three that GetValue sends to GetDateTimeValue.
        /// </summary>
        [DataMember(Order = 10, Name = "DateTimeValue")]
        [JsonConfEditor(
          Label = "Value",
          HelpText = "Parameter value.",
          TypeEditor = "timestamp",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && (" +
                    ".value == 'DateTime' || .value == 'DateTime2' || .value == 'DateTimeOffset'" +
                ") }" +
            " }"
        )]
        public override DateTime? DateTimeValue
        {
            get { return this.PropertyValue_DateTimeValue; }
            set { this.PropertyValue_DateTimeValue = value; }
        }

        private DateTime? PropertyValue_DefaultDateTimeValue = default(DateTime?);

        [DataMember(Order = 21, Name = "DefaultDateTimeValue")]
        [JsonConfEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
          TypeEditor = "timestamp",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && (" +
                    ".value == 'DateTime' || .value == 'DateTime2' || .value == 'DateTimeOffset'" +
                ") }" +
            " }"
        )]
        public override DateTime? DefaultDateTimeValue
        {
            get { return this.PropertyValue_DefaultDateTimeValue; }
            set { this.PropertyValue_DefaultDateTimeValue = value; }
        }

        private long? PropertyValue_IntValue = default(long?);

        /// <summary>
        /// One long? serves all eight integer DbTypes from Byte to UInt64, matching the integer
        /// case block in GetValue.
        /// </summary>
        [DataMember(Order = 10, Name = "IntValue")]
        [JsonConfIntegerEditor(
          Label = "Value",
          HelpText = "Parameter value.",
          Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && (" +
                    ".value == 'Byte' || .value == 'SByte' || .value == 'Int16' || .value == 'UInt16' || " +
                    ".value == 'Int32' || .value == 'UInt32' || .value == 'Int64' || .value == 'UInt64'" +
                ") }" +
            " }"
        )]
        public override long? IntValue
        {
            get { return this.PropertyValue_IntValue; }
            set { this.PropertyValue_IntValue = value; }
        }

        private long? PropertyValue_DefaultIntValue = default(long?);

        [DataMember(Order = 21, Name = "DefaultIntValue")]
        [JsonConfIntegerEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
          Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && (" +
                    ".value == 'Byte' || .value == 'SByte' || .value == 'Int16' || .value == 'UInt16' || " +
                    ".value == 'Int32' || .value == 'UInt32' || .value == 'Int64' || .value == 'UInt64'" +
                ") }" +
            " }"
        )]
        public override long? DefaultIntValue
        {
            get { return this.PropertyValue_DefaultIntValue; }
            set { this.PropertyValue_DefaultIntValue = value; }
        }

        // Real floating point number value or NULL value.
        private float? PropertyValue_FloatValue = default(float?);

        /// <summary>
        /// One float? serves Currency, Single, Decimal, Double and VarNumeric, matching the numeric
        /// case block in GetValue.
        /// </summary>
        [DataMember(Order = 10, Name = "FloatValue")]
        [JsonConfFloatEditor(
          Label = "Value",
          HelpText = "Parameter value.",
          Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && (" +
                    ".value == 'Currency' || .value == 'Single' || .value == 'Decimal' || .value == 'Double' || .value == 'VarNumeric'" +
                ") }" +
            " }"
        )]
        public override float? FloatValue
        {
            get { return this.PropertyValue_FloatValue; }
            set { this.PropertyValue_FloatValue = value; }
        }

        private float? PropertyValue_DefaultFloatValue = default(float?);

        [DataMember(Order = 21, Name = "DefaultFloatValue")]
        [JsonConfFloatEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
          Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && (" +
                    ".value == 'Currency' || .value == 'Single' || .value == 'Decimal' || .value == 'Double' || .value == 'VarNumeric'" +
                ") }" +
            " }"
        )]
        public override float? DefaultFloatValue
        {
            get { return this.PropertyValue_DefaultFloatValue; }
            set { this.PropertyValue_DefaultFloatValue = value; }
        }

        private object PropertyValue_ObjectValue = default(object);

        /// <summary>
        /// Edited as text and shown only for Object or Binary. These two types are the only named
        /// DbTypes that reach the default branch of GetValue.
        /// </summary>
        [DataMember(Order = 10, Name = "ObjectValue")]
        [TextEditor(
          Label = "Value",
          HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value != 'Dynamic' } && " +
                "._children{ .key == 'Type' && (" +
                    ".value == 'Object' || .value == 'Binary'" +
                ") }" +
            " }"
        )]
        public override object ObjectValue
        {
            get { return this.PropertyValue_ObjectValue; }
            set { this.PropertyValue_ObjectValue = value; }
        }

        private object PropertyValue_DefaultObjectValue = default(object);

        [DataMember(Order = 21, Name = "DefaultObjectValue")]
        [TextEditor(
          Label = "Explicit default value",
          HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
                "._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&" +
                "._children{ .key == 'Type' && (" +
                    ".value == 'Object' || .value == 'Binary'" +
                ") }" +
            " }"
        )]
        public override object DefaultObjectValue
        {
            get { return this.PropertyValue_DefaultObjectValue; }
            set { this.PropertyValue_DefaultObjectValue = value; }
        }

        /// <summary>
        /// Throws a plain Exception naming the parameter when Mode is null, before the type is
        /// looked at. Otherwise it routes by ParameterType through the same groups the ShowWhen
        /// expressions use. Example: ParameterType = Int16 calls GetIntValue(obj). When a DbType
        /// moves between groups, the matching ShowWhen lists must change with it, or the editor
        /// will show a field this method never reads.
        /// </summary>
        public override object GetValue(ObjVerEx obj)
        {
            if (this.Mode == null)
                throw new Exception($"Parameter mode not set for parameter '{this.Name}'.");

            switch (this.ParameterType) {
                case DbType.AnsiString:
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return this.GetTextValue(obj);
                case DbType.Boolean:
                    return this.GetBooleanValue(obj);
                case DbType.Date:
                    return this.GetDateValue(obj);
                case DbType.Time:
                    return this.GetTimeValue(obj);
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return this.GetDateTimeValue(obj);
                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return this.GetIntValue(obj);
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:
                    return this.GetFloatValue(obj);
                // Reached by Object and Binary and by any ParameterType value not named above.
                default:
                    return this.GetObjectValue(obj);
            }
        }

        /// <summary>
        /// Returns the value's ToString() text typed as object, or null when GetValue yields null.
        /// It also propagates GetValue's exception when Mode is null. Example: if GetBooleanValue
        /// returns a boxed true, the result is "True".
        /// </summary>
        public override object FormatStringValue(ObjVerEx obj)
        {
            object value = this.GetValue(obj);
            if (value == null)
                return null;

            return value.ToString();
        }

        /// <summary>
        /// FormatStringValue already yields a string or null, so the second ToString() keeps the
        /// same text. Null passes through as null rather than "", unlike the Query property of
        /// SqlSettings.
        /// </summary>
        public override string ToString(ObjVerEx obj)
        {
            object v = this.FormatStringValue(obj);
            if (v == null)
                return null;
            return v.ToString();
        }
    }
}
