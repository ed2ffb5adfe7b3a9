/*
 * Reads table and column names from an Access database file through the Jet OLE DB provider, runs
 * queries against it, and saves or reloads a grid of configuration rows as an XML file. The table
 * chosen in GetColumnsScama is kept in srcTableName and becomes the name of the table SaveConf
 * writes. LoadConf turns that name back into the bracketed form GetTableScama lists, so the usual
 * order is table list, column list, save, and later load. Only the two-argument constructor sets
 * the connection and file path these methods use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections;
using System.Web.UI.WebControls;
using BELVIDEX.RENVETRO.Common;

namespace BELVIDEX.RENVETRO.DBUtility
{
    public class AccessConfigurature
    {
        private string conStr = null;
        private OleDbConnection connection = null;
        private DataTable dataTable = new DataTable();
        /// <summary>
        /// Schema restrictions in catalog, schema, table, fourth-filter order; only the table slot
        /// is ever set, so the others stay null and match everything.
        /// </summary>
        private string[] restrictStr = new string[4];
        private GridView gridView;
        private string filePath;
        private List<ArrayList> listArrayList;
        private string[] confInfo;
        private string[] info = null;
        private string srcTableName = null;

        /// <summary>
        /// confInfo[0] is the path of the Access file; FilePath is where SaveConf writes and
        /// LoadConf reads the XML.
        /// </summary>
        public AccessConfigurature(string[] confInfo, string FilePath)
        {
            conStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + confInfo[0] + ";Persist Security Info=False";
            connection = new OleDbConnection(conStr);
            filePath = FilePath;
            info = confInfo;
        }

        /// <summary>
        /// Stores confInfo only; connection and filePath stay null with this constructor.
        /// </summary>
        public AccessConfigurature(string[] confInfo)
        {
            this.confInfo = confInfo;
        }

        /// <summary>
        /// 获得数据表字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<string> GetColumnsScama(string tableName)
        {
            //去了 [*]
            StringBuilder tempString = new StringBuilder(tableName);
            // Strips the brackets added by GetTableScama, so "[Orders]" becomes "Orders"; the name
            // needs at least two characters or Remove throws.
            tempString.Remove(0, 1);
            tempString.Remove(tempString.Length - 1, 1);
            tableName = tempString.ToString();

            // Kept for SaveConf, which names the saved table with it.
            srcTableName = tableName;

            //清空数据集
            dataTable.Columns.Clear();
            restrictStr[2] = tableName;

            List<string> columnsNames = new List<string>();

            connection.Open();
            try
            {
                // In each Columns schema row the column name sits at index 3, after catalog,
                // schema and table name.
                dataTable = connection.GetSchema("Columns", restrictStr);
                DataRowCollection rows = dataTable.Rows;

                foreach (DataRow row in rows)
                {
                    columnsNames.Add(row[3].ToString());
                }
            }
            finally
            {
                connection.Close();
            }

            return columnsNames;
        }

        /// <summary>
        /// 取得表名称
        /// </summary>
        /// <returns></returns>
        public List<string> GetTableScama()
        {
            //清空数据集
            dataTable.Columns.Clear();

            List<string> tableNames = new List<string>();

            // Cleared so a table name left by an earlier GetColumnsScama call does not narrow the
            // list to that one table.
            restrictStr[2] = null;
            connection.Open();
            try
            {
                dataTable = connection.GetSchema("tables", restrictStr);
                DataRowCollection rows = dataTable.Rows;
                foreach (DataRow row in rows)
                {
                    // Index 2 is the table name; it is bracketed, the form GetColumnsScama strips
                    // and LoadConf rebuilds.
                    tableNames.Add("[" + row[2].ToString() + "]");
                }
            }
            finally
            {
                connection.Close();
            }
            return tableNames;
        }

        /// <summary>
        /// 得到查询数据集
        /// </summary>
        /// <param name="queryStr"></param>
        /// <returns></returns>
        public DataTable GetQueryResultSet(string queryStr)
        {
            DataSet myDataSet = new DataSet();
            OleDbCommand myCommand = new OleDbCommand(queryStr, connection);
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand);

            try
            {
                // Fill opens the connection when it is closed and closes it afterwards.
                myAdapter.Fill(myDataSet);
            }
            catch
            {
                // Shows a fixed database-connection error message on the page for any failure,
                // then rethrows the original exception.
                JsAlert.Alert("数据库连接错误");
                throw;
            }

            return myDataSet.Tables[0];
        }

        /// <summary>
        /// 得到查询数据集
        /// </summary>
        /// <param name="queryStr"></param>
        /// <returns></returns>
        public DataSet GetQueryResultDataSet(string queryStr)
        {
            DataSet myDataSet = new DataSet();
            OleDbCommand myCommand = new OleDbCommand(queryStr, connection);
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand);

            try
            {
                myAdapter.Fill(myDataSet);
            }
            catch
            {
                JsAlert.Alert("数据库连接错误");
                throw;
            }

            return myDataSet;
        }

        public void SaveConf(List<ArrayList> laList)
        {
            listArrayList = laList;
            DataTable confTable = new DataTable(srcTableName);
            foreach (ArrayList arrayList in listArrayList)
            {
                // Unnamed columns are added until the table is as wide as the widest row so far,
                // so rows may differ in length and shorter rows leave their trailing cells empty.
                while (confTable.Columns.Count < arrayList.Count)
                {
                    confTable.Columns.Add();
                }
                confTable.Rows.Add(arrayList.ToArray());
            }
            // WriteSchema stores the column layout and table name with the data, so LoadConf can
            // rebuild the table through ReadXml.
            confTable.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }

        public void SaveConf(GridView dgv)
        {
            gridView = dgv;
            List<ArrayList> laList = new List<ArrayList>();
            foreach (GridViewRow row in gridView.Rows)
            {
                ArrayList arrayList = new ArrayList();
                foreach (TableCell cell in row.Cells)
                {
                    // Saves the rendered Text of each cell; GridView.Rows holds data rows only, so
                    // the header row is not saved.
                    arrayList.Add(cell.Text);
                }
                laList.Add(arrayList);
            }
            SaveConf(laList);
        }

        public void LoadConf(DropDownList tableSelectBox, GridView dgv)
        {
            DataTable confTable = new DataTable();
            confTable.ReadXml(filePath);
            // The table name read back is the srcTableName from save time, bracketed to match the
            // entries GetTableScama produced.
            tableSelectBox.SelectedValue = "[" + confTable.TableName + "]";
            dgv.DataSource = confTable;
            dgv.DataBind();
        }
    }
}
