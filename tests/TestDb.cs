using System.IO;
using Mono.Data.Sqlite;

namespace BELVIDEX.RENVETRO.Tests
{
    // Makes a new SQLite file for the stand-ins to open, with the given statements run on it.
    internal static class TestDb
    {
        public static void Create(string file, string sql)
        {
            File.Delete(file);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
