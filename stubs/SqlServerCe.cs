// Stand-in for SQL Server Compact, which cannot run here: the database file is a SQLite file,
// handled by Microsoft.Data.Sqlite. Only the members that the library calls are here.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : SqliteConnection
    {
        // No pooling, so a closed connection releases the file as SQL Server Compact does.
        public SqlCeConnection(string connectionString) : base(connectionString + ";Pooling=False") { }
    }

    public class SqlCeEngine
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        // SQLite creates the file when a connection first opens it.
        public void CreateDatabase() => Run(null);

        public void Shrink() => Run("VACUUM");

        private void Run(string sql)
        {
            using var connection = new SqlCeConnection(connectionString);
            connection.Open();
            if (sql == null)
                return;
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }
}
