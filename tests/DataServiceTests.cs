/*
 * Tests DataService against oracle.db, a SQLite file with emp rows 1 to 5 named A to E and one
 * docs row whose body is three bytes. Calls without a connection string read the same file that
 * OraConString names, so changes made through either kind of call show up in the other. The tests
 * cover scalars, readers, datasets, paging arithmetic, statements that report success as a bool,
 * adapter write-back, blob download, and the shared connection. They also check that an empty
 * connection string gives null or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using BELVIDEX.RENVETRO.BusinessService;
using Xunit;

namespace BELVIDEX.RENVETRO.Tests
{
    public class DataServiceTests
    {
        /// <summary>
        /// User Id and Password are not checked here; only Data Source, the file built in the
        /// constructor, matters.
        /// </summary>
        private const string OraConString = "Data Source=oracle.db;User Id=scott;Password=tiger";
        private readonly DataService service;

        public DataServiceTests()
        {
            // Rebuilt before each test, so rows that one test inserts or deletes never reach
            // another.
            TestDb.Create("oracle.db",
                "CREATE TABLE emp (id INTEGER PRIMARY KEY, name TEXT);" +
                "INSERT INTO emp VALUES (1, 'A'), (2, 'B'), (3, 'C'), (4, 'D'), (5, 'E');" +
                "CREATE TABLE docs (id INTEGER PRIMARY KEY, body BLOB);" +
                "INSERT INTO docs VALUES (1, X'00FF10');");
            service = new DataService();
        }

        private List<string> Names(DataTable table)
        {
            List<string> names = new List<string>();
            foreach (DataRow row in table.Rows)
            {
                // Every table passed here must have a name column.
                names.Add(row["name"].ToString());
            }
            return names;
        }

        [Fact]
        public void EncryptCodeChangesTheCodeAndGivesItBack()
        {
            string encrypted = service.EncryptCode("secret42");
            Assert.NotEqual("secret42", encrypted);
            // Applying EncryptCode to its own output restores the input, so the same call both
            // encrypts and decrypts.
            Assert.Equal("secret42", service.EncryptCode(encrypted));
        }

        [Fact]
        public void GetValueReturnsTheScalar()
        {
            // The scalar arrives as whatever boxed type the provider returns, so it is converted
            // before being compared with an int.
            Assert.Equal(5, Convert.ToInt32(service.GetValue("SELECT COUNT(*) FROM emp")));
        }

        [Fact]
        public void GetDataReaderReadsTheRows()
        {
            // Malformed SQL throws instead of giving a null reader.
            Assert.ThrowsAny<Exception>(() => service.GetDataReader("SELECT FROM emp"));
            OracleDataReader reader = service.GetDataReader("SELECT id, name FROM emp WHERE id <= 2 ORDER BY id");
            List<string> names = new List<string>();
            while (reader.Read())
            {
                // Joins the name with the id, so row 1 gives "A" + "1" = "A1".
                names.Add(reader["name"] + "" + reader[0]);
            }
            reader.Close();
            Assert.Equal(new[] { "A1", "B2" }, names);
        }

        [Fact]
        public void GetDatasetAndGetTableHoldTheRows()
        {
            Assert.Equal(5, service.GetDataset("SELECT * FROM emp").Tables[0].Rows.Count);
            Assert.Equal(new[] { "D", "E" }, Names(service.GetTable("SELECT name FROM emp WHERE id > 3 ORDER BY id")));
        }

        [Fact]
        public void PagedGetTableGivesThePageAndItsCounts()
        {
            int count, start, end, pages;
            // Page 3 of size 2 over 5 rows starts at row (3-1)*2+1 = 5 and ends at min(3*2, 5) =
            // 5, so only E is returned, with count 5.
            DataTable page = service.GetTable("SELECT name FROM emp ORDER BY id", 3, 2, out count, out start, out end);
            Assert.Equal(new[] { "E" }, Names(page));
            Assert.Equal(new[] { 5, 5, 5 }, new[] { count, start, end });

            // Page 2 of size 2 gives rows 3 and 4 (C, D); 5 rows at 2 per page round up to 3
            // pages.
            page = service.GetTable("SELECT name FROM emp ORDER BY id", 2, 2, out count, out pages);
            Assert.Equal(new[] { "C", "D" }, Names(page));
            Assert.Equal(new[] { 5, 3 }, new[] { count, pages });
            // With 5 rows at 5 per page, exact division gives 1 page with no extra empty page.
            service.GetTable("SELECT name FROM emp", 1, 5, out count, out pages);
            Assert.Equal(1, pages);
        }

        [Fact]
        public void ExecOraSqlRunsTheStatementOrGivesFalse()
        {
            Assert.True(service.ExecOraSql("INSERT INTO emp VALUES (6, 'F')"));
            Assert.Equal(6, Convert.ToInt32(service.GetValue("SELECT COUNT(*) FROM emp")));
            // A failing statement gives false instead of throwing.
            Assert.False(service.ExecOraSql("INSERT INTO nosuch VALUES (1)"));
        }

        [Fact]
        public void GetAdapterWritesChangesBack()
        {
            OracleDataAdapter adapter = service.GetAdapter("SELECT id, name FROM emp");
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            DataTable table = ds.Tables[0];
            table.Rows[0]["name"] = "Z";
            table.Rows[1].Delete();
            table.Rows.Add(9, "N");
            // Update writes all three kinds of change: row 1 renamed to Z, row 2 (B) deleted and
            // row 9 (N) added, which gives Z, C, D, E, N in id order.
            adapter.Update(ds);
            Assert.Equal(new[] { "Z", "C", "D", "E", "N" }, Names(service.GetTable("SELECT name FROM emp ORDER BY id")));
        }

        [Fact]
        public void DownloadDataWritesTheBlobToTheFile()
        {
            // The file starts with five bytes, so the three-byte result shows that it is
            // overwritten, not appended to; the query for id 2 finds no row and gives false.
            File.WriteAllBytes("body.bin", new byte[] { 1, 2, 3, 4, 5 });
            Assert.False(service.DownloadData("SELECT body FROM docs WHERE id = 2", "body.bin"));
            Assert.True(service.DownloadData("SELECT body FROM docs WHERE id = 1", "body.bin"));
            Assert.Equal(new byte[] { 0x00, 0xFF, 0x10 }, File.ReadAllBytes("body.bin"));
        }

        [Fact]
        public void CheckOraConnIsRightOpensOnlyAnExistingDataSource()
        {
            Assert.True(service.CheckOraConnIsRight(OraConString));
            // The missing file fails because the connection refuses to create one; an empty string
            // also gives false.
            Assert.False(service.CheckOraConnIsRight("Data Source=missing.db"));
            Assert.False(service.CheckOraConnIsRight(""));
        }

        [Fact]
        public void GetOraConnHandsOutTheSharedConnectionOnce()
        {
            OracleConnection connection = service.GetOraConn();
            Assert.Equal(ConnectionState.Open, connection.State);
            // A second call on the same service gives null instead of another connection; the test
            // closes the one it was given.
            Assert.Null(service.GetOraConn());
            connection.Close();
        }

        [Fact]
        public void ConnectionStringOverloadsUseThatDataSource()
        {
            // This overload hands back a connection that is not yet opened.
            Assert.Equal(ConnectionState.Closed, service.GetOraConn(OraConString).State);
            Assert.Equal(5, Convert.ToInt32(service.GetValue(OraConString, "SELECT COUNT(*) FROM emp")));
            OracleDataReader reader = service.GetDataReader(OraConString, "SELECT name FROM emp WHERE id = 2");
            Assert.True(reader.Read());
            Assert.Equal("B", reader[0]);
            reader.Close();
            Assert.Equal(5, service.GetDataset(OraConString, "SELECT * FROM emp").Tables[0].Rows.Count);
            Assert.Equal(new[] { "A" }, Names(service.GetTable(OraConString, "SELECT name FROM emp WHERE id = 1")));
            Assert.True(service.ExecOraSql(OraConString, "INSERT INTO emp VALUES (6, 'F')"));
            // The first insert is valid, but the batch gives false, and the final listing shows
            // that G was not kept.
            Assert.False(service.ExecOraSql(OraConString, "INSERT INTO emp VALUES (7, 'G'); INSERT INTO nosuch VALUES (1)"));
            Assert.True(service.ExecSysOraSql(OraConString, "DELETE FROM emp WHERE id = 1"));
            // The parameterless GetTable sees the insert of F and the delete of A made through
            // OraConString, so both reach the same file.
            Assert.Equal(new[] { "B", "C", "D", "E", "F" }, Names(service.GetTable("SELECT name FROM emp ORDER BY id")));
        }

        [Fact]
        public void ConnectionStringOverloadsGiveNothingForAnEmptyString()
        {
            // With an empty connection string, each overload gives null or false instead of
            // throwing.
            Assert.Null(service.GetOraConn(""));
            Assert.Null(service.GetValue("", "SELECT 1"));
            Assert.Null(service.GetDataReader("", "SELECT 1"));
            Assert.Null(service.GetDataset("", "SELECT 1"));
            Assert.Null(service.GetTable("", "SELECT 1"));
            Assert.False(service.ExecOraSql("", "SELECT 1"));
            Assert.False(service.ExecSysOraSql("", "SELECT 1"));
        }
    }
}
