// Stand-in for the Jet OLE DB provider, compiled into the library only off Windows, where Mono's
// System.Data.OleDb is not implemented. It holds just the members that DataBase calls and hands the
// work on to SQLite (Mono.Data.Sqlite): the connection string's Data Source names the database file,
// an SQLite file here. A data source that is no existing file fails to open, as under Jet.
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            object source;
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            if (given.TryGetValue("Data Source", out source))
                sqlite.DataSource = source.ToString().Replace('\\', Path.DirectorySeparatorChar);
            sqlite.FailIfMissing = true;
            Sqlite = new SqliteConnection(sqlite.ToString());
        }

        public ConnectionState State
        {
            get { return Sqlite.State; }
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }

    public class OleDbCommand
    {
        public OleDbCommand()
        { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public CommandType CommandType { get; set; }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public int ExecuteNonQuery()
        {
            return ToSqlite().ExecuteNonQuery();
        }

        internal SqliteCommand ToSqlite()
        {
            return new SqliteCommand(CommandText, Connection.Sqlite);
        }
    }

    public class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter Sqlite;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            Sqlite = new SqliteDataAdapter(selectCommand.ToSqlite());
        }

        public int Fill(DataSet dataSet)
        {
            return Sqlite.Fill(dataSet);
        }

        public int Update(DataSet dataSet)
        {
            return Sqlite.Update(dataSet);
        }
    }

    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            new SqliteCommandBuilder(adapter.Sqlite);
        }
    }
}
