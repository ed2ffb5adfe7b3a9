/*
 * Runs args[0] as SQL through DataService.GetTable and prints each row's values separated by tabs.
 * It then parses the Data Source out of the service's szOleConn and opens an AccessConfigurature
 * on that file with conf.xml. Last, it prints every table that the configuration reports, followed
 * by that table's columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BELVIDEX.RENVETRO.BusinessService;
using BELVIDEX.RENVETRO.DBUtility;

namespace BELVIDEX.RENVETRO.Example
{
    // Runs the SQL query given on the command line through DataService, then lists the OLE DB file's tables.
    public static class Program
    {
        public static void Main(string[] args)
        {
            DataService service = new DataService();
            // With no command-line argument, args[0] throws IndexOutOfRangeException before any
            // query runs.
            DataTable table = service.GetTable(args[0]);
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine(string.Join("\t", row.ItemArray));
            }

            string dataSource = new DbConnectionStringBuilder { ConnectionString = service.szOleConn }["Data Source"].ToString();
            AccessConfigurature conf = new AccessConfigurature(new string[] { dataSource }, "conf.xml");
            foreach (string tableName in conf.GetTableScama())
            {
                List<string> columns = conf.GetColumnsScama(tableName);
                Console.WriteLine(tableName + ": " + string.Join(", ", columns));
            }
        }
    }
}
