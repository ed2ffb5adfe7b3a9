// Stand-in for the System.Data.OleDb classes that DataService and AccessConfigurature call: Mono implements
// no OLE DB and the Jet provider can't be had here, so each class hands its work on to SQLite through
// Mono.Data.Sqlite. The connection string's Data Source names an existing SQLite file; Provider is not read.
// System.Data holds the same type names, so this file is compiled into each project that uses it, as internal classes.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class OleDbConnection
    {
        internal readonly SqliteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object dataSource;
            builder.TryGetValue("Data Source", out dataSource);
            Inner = new SqliteConnection("Data Source=" + dataSource + ";FailIfMissing=True");
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return Inner.GetSchema(collectionName, restrictionValues);
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(this, Inner.BeginTransaction(isolationLevel));
        }
    }

    internal sealed class OleDbCommand
    {
        internal readonly SqliteCommand Inner = new SqliteCommand();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            Inner.CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public OleDbConnection Connection
        {
            set { Inner.Connection = value.Inner; }
        }

        public OleDbTransaction Transaction
        {
            set { Inner.Transaction = value.Inner; }
        }

        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(Inner.ExecuteReader(behavior));
        }
    }

    internal sealed class OleDbDataReader
    {
        internal readonly SqliteDataReader Inner;

        internal OleDbDataReader(SqliteDataReader inner)
        {
            Inner = inner;
        }
    }

    internal sealed class OleDbTransaction
    {
        internal readonly SqliteTransaction Inner;
        private readonly OleDbConnection connection;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        // Null once the transaction is committed or rolled back, as OLE DB's is.
        public OleDbConnection Connection
        {
            get { return Inner.Connection == null ? null : connection; }
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            try
            {
                Inner.Rollback();
            }
            catch (Exception ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }
    }

    internal sealed class OleDbException : DbException
    {
        public OleDbException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal sealed class OleDbDataAdapter
    {
        private readonly SqliteDataAdapter inner;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            inner = new SqliteDataAdapter(selectCommand.Inner);
        }

        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
            : this(new OleDbCommand(selectCommandText, new OleDbConnection(selectConnectionString)))
        {
        }

        public int Fill(DataSet dataSet)
        {
            return inner.Fill(dataSet);
        }
    }
}
