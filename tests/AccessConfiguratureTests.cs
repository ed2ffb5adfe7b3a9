/*
 * Tests AccessConfigurature against access.db, a SQLite file holding a users table with two rows
 * and an empty roles table. The file is rebuilt for every test. The tests cover bracketed table
 * listing and column listing, and plain queries through both AccessConfigurature and DataService's
 * OLE DB call. They also check how failed queries behave inside a web request, run in a separate
 * AppDomain, and how column captions round-trip through SaveConf and LoadConf into a DropDownList
 * and a GridView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using BELVIDEX.RENVETRO.BusinessService;
using BELVIDEX.RENVETRO.DBUtility;
using Xunit;

namespace BELVIDEX.RENVETRO.Tests
{
    public class AccessConfiguratureTests
    {
        private readonly AccessConfigurature conf;

        public AccessConfiguratureTests()
        {
            // xUnit builds a new instance for each test, and TestDb.Create deletes the file first,
            // so every test starts from the same two users.
            TestDb.Create("access.db",
                "CREATE TABLE users (id INTEGER PRIMARY KEY, name TEXT);" +
                "INSERT INTO users VALUES (1, 'ann'), (2, 'bob');" +
                "CREATE TABLE roles (code TEXT, title TEXT);");
            conf = new AccessConfigurature(new string[] { "access.db" }, "conf.xml");
        }

        [Fact]
        public void GetTableScamaListsEveryTableAfterGetColumnsScama()
        {
            // Names come back in square brackets and in creation order; the repeat after
            // GetColumnsScama checks that listing columns leaves the table list as it was.
            Assert.Equal(new[] { "[users]", "[roles]" }, conf.GetTableScama());
            Assert.Equal(new[] { "id", "name" }, conf.GetColumnsScama("[users]"));
            Assert.Equal(new[] { "[users]", "[roles]" }, conf.GetTableScama());
        }

        [Fact]
        public void QueriesGiveTheirRows()
        {
            Assert.Equal("bob", conf.GetQueryResultSet("SELECT name FROM users WHERE id = 2").Rows[0][0]);
            Assert.Equal(2, conf.GetQueryResultDataSet("SELECT * FROM users").Tables[0].Rows.Count);
            Assert.Equal(2, new DataService().GetOleDataset("SELECT * FROM users").Tables[0].Rows.Count);
        }

        [Fact]
        public void FailingQueryAlertsTheResponse()
        {
            // A web context makes System.Web serve its whole domain's settings, so it gets a domain of its own.
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack is given a static method, and results come back only as strings
                // through SetData and GetData, which can cross the domain boundary.
                domain.DoCallBack(QueryNoSuchTableInAWebContext);
                Assert.Contains("no such table: nosuch", (string)domain.GetData("tableError"));
                Assert.Contains("no such table: nosuch", (string)domain.GetData("dataSetError"));
                // Besides throwing, the failed query must also write the alert script into the
                // response that the web context captures.
                Assert.Contains("alert('数据库连接错误')", (string)domain.GetData("response"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void QueryNoSuchTableInAWebContext()
        {
            StringWriter writer = new StringWriter();
            // The response writes into the StringWriter, so whatever the code sends to
            // HttpContext.Current.Response can be read back afterwards.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(writer));
            AccessConfigurature conf = new AccessConfigurature(new string[] { "access.db" }, "conf.xml");
            AppDomain.CurrentDomain.SetData("tableError", Record.Exception(() => conf.GetQueryResultSet("SELECT * FROM nosuch")).Message);
            Exception error = Record.Exception(() => conf.GetQueryResultDataSet("SELECT * FROM nosuch"));
            // Record.Exception gives null when nothing is thrown; storing null makes the
            // Assert.Contains above fail, so this query is also required to throw.
            AppDomain.CurrentDomain.SetData("dataSetError", error == null ? null : error.Message);
            AppDomain.CurrentDomain.SetData("response", writer.ToString());
        }

        [Fact]
        public void SavedConfigurationLoadsIntoTheControls()
        {
            // The save follows a column listing of [users], and the loads below expect [users] to
            // be the selected table.
            conf.GetColumnsScama("[users]");
            // Each ArrayList pairs a column name with its caption, e.g. id with its caption, which
            // becomes cell 1 of the first grid row.
            conf.SaveConf(new List<ArrayList> { new ArrayList { "id", "编号" }, new ArrayList { "name", "Name" } });
            DropDownList tables = new DropDownList();
            foreach (string table in conf.GetTableScama())
            {
                tables.Items.Add(table);
            }
            GridView grid = new GridView();
            // LoadConf selects the saved table in the list and fills the grid with one row per
            // saved column.
            conf.LoadConf(tables, grid);
            Assert.Equal("[users]", tables.SelectedValue);
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal("编号", grid.Rows[0].Cells[1].Text);

            // Saving from the grid and loading into a fresh grid must keep both cells: the column
            // name in cell 0 and the caption in cell 1.
            conf.SaveConf(grid);
            tables.SelectedIndex = 0;
            GridView reloaded = new GridView();
            conf.LoadConf(tables, reloaded);
            Assert.Equal("[users]", tables.SelectedValue);
            Assert.Equal("Name", reloaded.Rows[1].Cells[1].Text);
            Assert.Equal("name", reloaded.Rows[1].Cells[0].Text);
        }
    }
}
