// Stand-in for Oracle.ManagedDataAccess (Oracle's managed ADO.NET provider), namespace
// Oracle.ManagedDataAccess.Client. The parts only create an OracleConnection from a connection string
// and use it through IDbConnection (Dapper, CreateCommand, parameters). No Oracle client or server is part
// of this build: the classes below derive from System.Data.Common, keep their settings, and Open() (and
// so every command execution) throws an OracleException saying there is no Oracle server in this build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>Error raised by this provider.</summary>
    [Serializable]
    public sealed partial class OracleException : DbException
    {
        public OracleException(string message) : base(message) { }
        /// <summary>
        /// This is always -1 in this stub. The real OracleException carries the Oracle error number
        /// of the failure.
        /// </summary>
        public int Number => -1;
    }

    public sealed partial class OracleConnection : DbConnection, ICloneable
    {
        internal const string NoServer = "No Oracle server in this build: Oracle.ManagedDataAccess is a stand-in that cannot connect to a database.";
        string _connectionString = string.Empty;

        public OracleConnection() { }
        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                var builder = new DbConnectionStringBuilder();
                builder.ConnectionString = value ?? string.Empty; // validates the key=value syntax
                _connectionString = value ?? string.Empty;
            }
        }

        string Setting(params string[] keys)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            foreach (var k in keys)
                if (builder.TryGetValue(k, out var v)) return Convert.ToString(v);
            return string.Empty;
        }

        public override string DataSource => Setting("Data Source", "DataSource");
        public override string Database => string.Empty;
        public override string ServerVersion => throw new InvalidOperationException("Connection is not open.");
        /// <summary>
        /// This is always Closed because Open never succeeds here. The real connection reports Open
        /// after a successful Open().
        /// </summary>
        public override ConnectionState State => ConnectionState.Closed;
        public override int ConnectionTimeout
            => int.TryParse(Setting("Connection Timeout"), out var t) ? t : 15;

        /// <summary>
        /// Every call throws an OracleException that names the data source. The real provider
        /// connects to the server here.
        /// </summary>
        public override void Open() => throw new OracleException(NoServer + " (Data Source '" + DataSource + "')");
        public override void Close() { }
        public override void ChangeDatabase(string databaseName) => throw new OracleException(NoServer);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new InvalidOperationException("Connection is not open.");

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        public object Clone() => new OracleConnection(_connectionString);
    }

    public sealed partial class OracleCommand : DbCommand, ICloneable
    {
        readonly OracleParameterCollection _parameters = new OracleParameterCollection();

        public OracleCommand() { }
        public OracleCommand(string commandText) { CommandText = commandText; }
        public OracleCommand(string commandText, OracleConnection connection) { CommandText = commandText; Connection = connection; }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 0;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.None;
        public bool BindByName { get; set; }
        public new OracleConnection Connection { get; set; }
        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (OracleConnection)value;
        }
        protected override DbTransaction DbTransaction { get; set; }
        public new OracleParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public new OracleParameter CreateParameter() => new OracleParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        OracleException NotConnected() => new OracleException(OracleConnection.NoServer);
        public override void Cancel() { }
        /// <summary>
        /// Every execute method, and Prepare, throws an OracleException without reaching any
        /// database. The real command runs its text on the server of its open connection.
        /// </summary>
        public override int ExecuteNonQuery() => throw NotConnected();
        public override object ExecuteScalar() => throw NotConnected();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw NotConnected();
        public override void Prepare() => throw NotConnected();

        public object Clone()
        {
            var c = new OracleCommand(CommandText, Connection) { CommandType = CommandType, CommandTimeout = CommandTimeout, BindByName = BindByName };
            foreach (OracleParameter p in _parameters) c.Parameters.Add(p.Clone());
            return c;
        }
    }

    public sealed partial class OracleParameter : DbParameter
    {
        public OracleParameter() { }
        public OracleParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }

        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;

        internal OracleParameter Clone() => (OracleParameter)MemberwiseClone();
    }

    public sealed partial class OracleParameterCollection : DbParameterCollection
    {
        readonly List<OracleParameter> _items = new List<OracleParameter>();
        readonly object _sync = new object();

        static OracleParameter Cast(object value)
            => value as OracleParameter ?? throw new InvalidCastException("Only OracleParameter objects can be added.");

        public OracleParameter Add(OracleParameter parameter) { _items.Add(Cast(parameter)); return parameter; }
        public OracleParameter Add(string name, object value) => Add(new OracleParameter(name, value));

        public override int Count => _items.Count;
        public override object SyncRoot => _sync;
        public override int Add(object value) { _items.Add(Cast(value)); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as OracleParameter);
        public override int IndexOf(string parameterName)
            => _items.FindIndex(p => string.Equals(p.ParameterName?.TrimStart(':'), parameterName?.TrimStart(':'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, Cast(value));
        public override void Remove(object value) => _items.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName)
        {
            var i = IndexOf(parameterName);
            return i < 0 ? throw new IndexOutOfRangeException(parameterName) : _items[i];
        }
        protected override void SetParameter(int index, DbParameter value) => _items[index] = Cast(value);
        protected override void SetParameter(string parameterName, DbParameter value)
        {
            var i = IndexOf(parameterName);
            if (i < 0) _items.Add(Cast(value)); else _items[i] = Cast(value);
        }
    }
}
