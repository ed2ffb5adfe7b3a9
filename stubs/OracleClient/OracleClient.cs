// Stand-in for System.Data.OracleClient: no Oracle client or server can be had here, so each class
// hands its work on to SQLite through Mono.Data.Sqlite. The connection string's Data Source names an
// existing SQLite file; User Id and Password are accepted and not checked.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection
    {
        internal readonly SqliteConnection Inner;

        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object dataSource;
            builder.TryGetValue("Data Source", out dataSource);
            Inner = new SqliteConnection("Data Source=" + dataSource + ";FailIfMissing=True");
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(null, this);
        }

        public OracleTransaction BeginTransaction(IsolationLevel il)
        {
            return new OracleTransaction(Inner.BeginTransaction(il));
        }
    }

    public sealed class OracleCommand
    {
        internal readonly SqliteCommand Inner;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            Inner = new SqliteCommand(commandText, connection.Inner);
        }

        internal OracleCommand(SqliteCommand inner)
        {
            Inner = inner;
        }

        public string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return Inner.CommandType; }
            set { Inner.CommandType = value; }
        }

        public OracleTransaction Transaction
        {
            // Only a setter exists in this stub; the System.Data.OracleClient property can also be
            // read.
            set { Inner.Transaction = value.Inner; }
        }

        public object ExecuteScalar()
        {
            return Inner.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }

        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(Inner.ExecuteReader());
        }

        public OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OracleDataReader(Inner.ExecuteReader(behavior));
        }
    }

    public sealed class OracleDataReader
    {
        private readonly SqliteDataReader inner;

        internal OracleDataReader(SqliteDataReader reader)
        {
            inner = reader;
        }

        public object this[int i]
        {
            get { return inner[i]; }
        }

        public object this[string name]
        {
            get { return inner[name]; }
        }

        public bool Read()
        {
            return inner.Read();
        }

        public OracleLob GetOracleLob(int i)
        {
            return new OracleLob((byte[])inner.GetValue(i));
        }

        public void Close()
        {
            inner.Close();
        }
    }

    public sealed class OracleLob : MemoryStream
    {
        public static new readonly OracleLob Null = new OracleLob(new byte[0]);

        /// <summary>
        /// Passing false makes the stream read-only, so Write throws NotSupportedException here,
        /// unlike System.Data.OracleClient's OracleLob, which can be written inside a transaction.
        /// </summary>
        internal OracleLob(byte[] value) : base(value, false)
        {
        }
    }

    public sealed class OracleTransaction
    {
        internal readonly SqliteTransaction Inner;

        internal OracleTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    public sealed class OracleDataAdapter
    {
        internal readonly SqliteDataAdapter Inner;

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
            : this(new OracleCommand(selectCommandText, selectConnection))
        {
        }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            Inner = new SqliteDataAdapter(selectCommand.Inner);
        }

        public OracleCommand InsertCommand
        {
            set { Inner.InsertCommand = value.Inner; }
        }

        public OracleCommand UpdateCommand
        {
            set { Inner.UpdateCommand = value.Inner; }
        }

        public OracleCommand DeleteCommand
        {
            set { Inner.DeleteCommand = value.Inner; }
        }

        public int Fill(DataSet dataSet)
        {
            return Inner.Fill(dataSet);
        }

        public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
        {
            return Inner.Fill(dataSet, startRecord, maxRecords, srcTable);
        }

        public int Update(DataSet dataSet)
        {
            return Inner.Update(dataSet);
        }
    }

    public sealed class OracleCommandBuilder
    {
        private readonly SqliteCommandBuilder inner;

        public OracleCommandBuilder(OracleDataAdapter adapter)
        {
            inner = new SqliteCommandBuilder(adapter.Inner);
        }

        public OracleCommand GetInsertCommand()
        {
            return new OracleCommand(inner.GetInsertCommand());
        }

        public OracleCommand GetUpdateCommand()
        {
            return new OracleCommand(inner.GetUpdateCommand());
        }

        public OracleCommand GetDeleteCommand()
        {
            return new OracleCommand(inner.GetDeleteCommand());
        }
    }
}
