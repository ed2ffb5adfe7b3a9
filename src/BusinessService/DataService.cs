/*
 * Wraps ADO.NET access to Oracle, plus one OLE DB source, behind calls that take SQL text and
 * return a scalar, a reader, a data set, a table, an adapter or a success flag. Methods without a
 * connection-string parameter share one OracleConnection built in the constructor from the
 * OraConString setting. Each of them opens it and, except the reader methods, closes it again, so
 * they expect it closed on entry and cannot overlap. Overloads taking a connection string build a
 * fresh connection per call through GetOraConn(string) and return null or false when that string
 * is empty. The paged GetTable overloads first run a count query through GetValue, then reopen the
 * shared connection to fetch one page.
 */
using System;
using System.Configuration;
using System.IO;
using BELVIDEX.RENVETRO.Common;

using System.Data;
using System.Data.OleDb;
using System.Data.OracleClient;

namespace BELVIDEX.RENVETRO.BusinessService
{
    /// <summary>
    /// Each instance holds its own shared connection and two connection strings, set once in the
    /// constructor and reused by every call.
    /// </summary>
    public sealed class DataService
    {
        /// <summary>
        /// Reads both connection strings from appSettings; the Oracle connection is created here
        /// but not opened, and the OLE DB string is only stored for the methods that build their
        /// own OleDbConnection.
        /// </summary>
        public DataService()
        {
           szOraConn = ConfigurationSettings.AppSettings["OraConString"];
           oraConnection = new OracleConnection(szOraConn);
           szOleConn = System.Configuration.ConfigurationSettings.AppSettings["OleConString"];              
        }

        /// <summary>
        /// Opens the shared connection and hands it over only when it was closed; if it is already
        /// open the result is null, so callers must check for null and must close what they
        /// receive.
        /// </summary>
        public OracleConnection GetOraConn()
        {
            if (oraConnection.State == ConnectionState.Closed)
            {
                oraConnection.Open();
                return oraConnection;
            }
            else
            {
                return null;
            }
        }

        public object GetValue(string sql)
        {
            OracleCommand cmd = new OracleCommand(sql, oraConnection);
            cmd.CommandType = CommandType.Text;
            try
            {
                // Opening fails if the shared connection is already open, for example while a
                // reader from GetDataReader is still open; the finally block closes it on every
                // path.
                oraConnection.Open();

                // ExecuteScalar gives the first column of the first row, or null when the query
                // returns no rows; the paged GetTable overloads turn that null into a count of
                // zero.
                object obj = cmd.ExecuteScalar();
                oraConnection.Close();
                return obj;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oraConnection.Close();
            }
        }

        public OracleDataReader GetDataReader(string sql)
        {
            OracleCommand cmd = new OracleCommand(sql, oraConnection);
            cmd.CommandType = CommandType.Text;
            try
            {
                oraConnection.Open();
                // CloseConnection ties the shared connection to the reader: it stays open until
                // the caller closes the reader, and the other shared-connection methods cannot
                // open it meanwhile.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                // Closed here on failure because no reader exists that could close it later.
                oraConnection.Close();
                throw ex;
            }
        }
        public DataSet GetDataset(string sql)
        {
            OracleDataAdapter da = new OracleDataAdapter(sql, oraConnection);
            DataSet ds = new DataSet();
            try
            {
                oraConnection.Open();
                // Fill loads every result set of the query, each into its own table of the data
                // set.
                da.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oraConnection.Close();
            }
        }

        public DataTable GetTable(string sql)
        {
            OracleDataAdapter da = new OracleDataAdapter(sql, oraConnection);
            DataSet ds = new DataSet();
            try
            {
                oraConnection.Open();
                da.Fill(ds);
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oraConnection.Close();
            }
        }

        /// <summary>
        /// Returns one page of rows and reports the total row count plus the 1-based first and last
        /// record numbers of that page; for nPage 3 and nPageSize 10 the page covers records 21 to
        /// 30, and with 25 rows in total nEndRecs is cut to 25.
        /// </summary>
        public DataTable GetTable(string sql, int nPage, int nPageSize, out int nRecsCount, out int nStartRecs, out int nEndRecs)
        {
            OracleDataAdapter da = new OracleDataAdapter(sql, oraConnection);
            DataSet ds = new DataSet();
            try
            {
                // The caller's query becomes a subquery, so the count covers exactly the rows that
                // query would return.
                string sqlFilterString = "Select Count(*) From ( " + sql + ")";
                // GetValue opens and closes the shared connection itself, which is why the count
                // runs before the Open below and not after it.
                object obj = GetValue(sqlFilterString);
                if (obj != null)
                {
                    nRecsCount = Convert.ToInt32(obj);
                }
                else
                {
                    nRecsCount = 0;
                }
                nStartRecs = (nPage - 1) * nPageSize + 1;
                nEndRecs = nPage * nPageSize;
                if (nEndRecs > nRecsCount)
                {
                    nEndRecs = nRecsCount;
                }
                oraConnection.Open();
                // Fill skips nStartRecs - 1 rows (20 for page 3 of size 10) and keeps at most
                // nPageSize rows in a table named Table1.
                da.Fill(ds, nStartRecs - 1, nPageSize, "Table1");
                return ds.Tables["Table1"];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oraConnection.Close();
            }
        }

        /// <summary>
        /// Same paging as the overload above, but reports the number of pages instead of the record
        /// range of the page.
        /// </summary>
        public DataTable GetTable(string sql, int nPage, int nPageSize, out int nRecsCount, out int nPageCount)
        {
            OracleDataAdapter da = new OracleDataAdapter(sql, oraConnection);
            DataSet ds = new DataSet();
            try
            {
                string sqlFilterString = "Select Count(*) From ( " + sql + " )";
                object obj = GetValue(sqlFilterString);
                if (obj != null)
                {
                    nRecsCount = Convert.ToInt32(obj);
                }
                else
                {
                    nRecsCount = 0;
                }
                int nStartRecs = (nPage - 1) * nPageSize + 1;
                int nEndRecs = nPage * nPageSize;
                if (nEndRecs > nRecsCount)
                {
                    nEndRecs = nRecsCount;
                }
                // The page count rounds up: 30 rows of size 10 give 3 pages, 25 rows leave
                // remainder 5 and also give 3 pages, 0 rows give 0; nPageSize must not be zero, as
                // the remainder would throw.
                if (nRecsCount % nPageSize == 0)
                {
                    nPageCount = nRecsCount / nPageSize;
                }
                else
                {
                    nPageCount = nRecsCount / nPageSize + 1;
                }

                oraConnection.Open();
                da.Fill(ds, nStartRecs - 1, nPageSize, "Table1");

                return ds.Tables["Table1"];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oraConnection.Close();
            }
        }

        /// <summary>
        /// Runs a statement on its own new connection built from szOraConn, so the shared
        /// connection is not touched; any failure while executing goes to debug output and shows
        /// only as false.
        /// </summary>
        public bool ExecOraSql(string strSql)
        {
            bool bSucc = false;
            OracleConnection conn = new OracleConnection(szOraConn);
            // Open sits outside the try, so a failure to connect propagates as an exception
            // instead of returning false.
            conn.Open();
            OracleCommand cmd = conn.CreateCommand();
            try
            {
                cmd.CommandText = strSql;

                cmd.ExecuteNonQuery();
                bSucc = true;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally
            {
                conn.Close();
            }
            return bSucc;
        }

        /// <summary>
        /// Builds an adapter whose select runs on the shared connection and whose insert, update
        /// and delete commands OracleCommandBuilder derives from that select, which needs the query
        /// to read a single table with a primary key or unique column.
        /// </summary>
        public OracleDataAdapter GetAdapter(string strSql)
        {
            OracleCommand commToUp = oraConnection.CreateCommand();
            commToUp.CommandText = strSql;
            commToUp.CommandType = CommandType.Text;
              
            OracleDataAdapter adapter = new OracleDataAdapter(commToUp);
            OracleCommandBuilder cmdBuilder = new OracleCommandBuilder(adapter);
            adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
            adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
            adapter.InsertCommand = cmdBuilder.GetInsertCommand();
            return adapter;
        }
        /// <summary>
        /// Copies the LOB in the first column of the first row returned by szSql into szFilePath,
        /// creating or overwriting the file, and returns true only when the whole copy finishes.
        /// </summary>
        public bool DownloadData(string szSql, string szFilePath)
        {
            bool bSucc = false;
            FileStream fs = null;
            OracleDataReader dr = null;

            try
            {
                fs = new FileStream(szFilePath, FileMode.Create, FileAccess.Write);
              
                OracleCommand cmd = new OracleCommand(szSql,oraConnection);
                // Unlike the other shared-connection methods, this one opens only when the
                // connection is closed, yet the finally block closes it in every case.
                if (oraConnection.State == System.Data.ConnectionState.Closed)
                    oraConnection.Open();
                dr = cmd.ExecuteReader();
                OracleLob MyLob = OracleLob.Null;
                // The LOB is copied in chunks of up to 1024000 bytes; Read returns 0 at its end,
                // which ends the loop.
                byte[] buffer = new byte[1024000];
                // When the query returns no rows, GetOracleLob throws and the method returns false
                // through the catch.
                dr.Read();
                MyLob = dr.GetOracleLob(0);
                int len = MyLob.Read(buffer, 0, buffer.Length);
                while (len > 0)
                {
                    fs.Write(buffer,0,len);
                    len = MyLob.Read(buffer, 0, buffer.Length);
                }
                MyLob.Close();
                dr.Close();
                fs.Close();


                bSucc = true;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally
            {
                // These closes repeat the ones in the try so that a failure part way still
                // releases the reader and the file; a partly written file stays on disk.
                if (dr != null) dr.Close();
                if (fs != null) fs.Close();
                oraConnection.Close();
            }
            return bSucc;
        }

        /// <summary>
        /// Returns a reader over the OLE DB source on a new connection that closes when the caller
        /// closes the reader; on failure the connection is closed, the error written to debug
        /// output and rethrown.
        /// </summary>
        private OleDbDataReader getOleDataReader(string strSql)
        {
            OleDbDataReader olDr = null;
            OleDbConnection oleConnection = new OleDbConnection(szOleConn);
            try
            {

                oleConnection.Open();
                OleDbCommand olComm = new OleDbCommand(strSql, oleConnection);
                olDr = olComm.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                oleConnection.Close();
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                throw ex;
            }


            return olDr;
        }

        /// <summary>
        /// Runs one statement on the OLE DB source inside a read-committed transaction on a new
        /// connection, committing on success and rolling back on failure, and reports the outcome
        /// as a bool.
        /// </summary>
        private bool ExecOleSql(string strSql)
        {
            bool bSucc = false;
            OleDbConnection conn = new OleDbConnection(szOleConn);
            conn.Open();
            OleDbCommand cmd = conn.CreateCommand();
            // The command must carry this transaction, because OLE DB refuses to run a command
            // without it on a connection with a pending local transaction.
            OleDbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
            cmd.Connection = conn;
            cmd.Transaction = tran;
            try
            {
                cmd.CommandText = strSql;

                cmd.ExecuteNonQuery();
                tran.Commit();
                bSucc = true;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                // A failed rollback is caught so it cannot escape the method; it is logged only
                // while the transaction still has a connection.
                try
                {
                    tran.Rollback();
                }
                catch (OleDbException oleEx)
                {
                    if (tran.Connection != null)
                    {
                        System.Diagnostics.Debug.WriteLine(oleEx.ToString());
                    }
                }
            }
            finally
            {
                conn.Close();
            }
            return bSucc;
        }

        /// <summary>
        /// The adapter is given the connection string rather than oleCon, so Fill builds and
        /// manages its own connection.
        /// </summary>
        public DataSet GetOleDataset(string sql)
        {
            OleDbConnection oleCon = new OleDbConnection(szOleConn);
            OleDbDataAdapter oda = new OleDbDataAdapter(sql, szOleConn);
            DataSet ds = new DataSet();
            try
            {
                oleCon.Open();
                oda.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oleCon.Close();
            }
        }

        /// <summary>
        /// XORs each ASCII byte of strCode with a byte of a fixed ASCII key and decodes the result
        /// as ASCII, so the output is as long as the input.
        /// </summary>
        public string EncryptCode(string strCode)
        {
            byte[] codebyte = System.Text.Encoding.ASCII.GetBytes(strCode);
            byte[] keybyte = System.Text.Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
            byte[] retStr = new byte[strCode.Length];
            int j = 0;

            for (int i = 0; i < strCode.Length; i++)
            {

                j = (j != keybyte.Length) ? j++ : 1;
                retStr[i] = (byte)(codebyte[i] ^ keybyte[j]);
            }

            return System.Text.Encoding.ASCII.GetString(retStr, 0, retStr.Length);
        }

        /// <summary>
        /// Tests a connection string by opening and closing a connection built from it; an empty
        /// string or any failure to open gives false, with the error written to debug output.
        /// </summary>
        public bool CheckOraConnIsRight(string szOraCon)
        {
            bool bTest = false;
            OracleConnection oraCon = GetOraConn(szOraCon);
            if (oraCon != null)
            {
                try
                {
                    oraCon.Open();
                    bTest = true;
                    oraCon.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
            }

            return bTest;
        }

        /// <summary>
        /// Returns a new, unopened connection for szOraCon, or null for an empty string; callers
        /// open and close it themselves.
        /// </summary>
        public OracleConnection GetOraConn(string szOraCon)
        {
            if (szOraCon.Length == 0) return null;
            OracleConnection oraCon = new OracleConnection(szOraCon);
            try
            {
                if (oraCon.State == ConnectionState.Closed)
                {
                    return oraCon;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Per-call counterpart of GetValue(string): the connection comes from szOraCon and is
        /// closed in finally; an empty string yields null, the same value as a query with no rows.
        /// </summary>
        public object GetValue(string szOraCon, string sql)
        {
            OracleConnection oraCon = GetOraConn(szOraCon);
            if (oraCon == null) return null;
            OracleCommand cmd = new OracleCommand(sql, oraCon);
            cmd.CommandType = CommandType.Text;
            try
            {
                oraCon.Open();

                object obj = cmd.ExecuteScalar();
                oraCon.Close();
                return obj;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                oraCon.Close();
            }
        }

        /// <summary>
        /// Returns a reader whose connection closes with it, or null for an empty connection
        /// string; the caller must close the reader.
        /// </summary>
        public OracleDataReader GetDataReader(string szOraCon, string sql)
        {
            OracleConnection oraCon = GetOraConn(szOraCon);
            if (oraCon == null) return null;
            OracleCommand cmd = new OracleCommand(sql, oraCon);
            cmd.CommandType = CommandType.Text;
            try
            {
                oraCon.Open();
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                oraCon.Close();
                throw ex;
            }
        }
        /// <summary>
        /// Like GetDataset(string) but on a new connection from szOraCon, returning null for an
        /// empty string.
        /// </summary>
        public DataSet GetDataset(string szOraCon, string sql)
        {
            OracleConnection oraCon = GetOraConn(szOraCon);
            if (oraCon == null) return null;
            OracleDataAdapter da = new OracleDataAdapter(sql, oraCon);
            DataSet ds = new DataSet();
            try
            {
                oraCon.Open();
                da.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oraCon.Close();
            }
        }

        /// <summary>
        /// Returns only the first result table, on a new connection from szOraCon; errors are
        /// written to debug output and rethrown.
        /// </summary>
        public DataTable GetTable(string szOraCon, string sql)
        {
            OracleConnection oraCon = GetOraConn(szOraCon);
            if (oraCon == null) return null;
            OracleDataAdapter da = new OracleDataAdapter(sql, oraCon);
            DataSet ds = new DataSet();
            try
            {
                oraCon.Open();
                da.Fill(ds);
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                oraCon.Close();
            }
        }

        /// <summary>
        /// Runs one statement in a read-committed transaction on a new connection from szOraCon;
        /// false means an empty string or a failed statement, while a failure to open still throws.
        /// </summary>
        public bool ExecOraSql(string szOraCon, string strSql)
        {
            bool bSucc = false;
            OracleConnection conn = GetOraConn(szOraCon);
            if (conn == null) return bSucc;
          
            conn.Open();
            OracleCommand cmd = conn.CreateCommand();
            OracleTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
            cmd.Transaction = tran;
            try
            {
                cmd.CommandText = strSql;

                cmd.ExecuteNonQuery();
                tran.Commit();
                bSucc = true;

            }
            catch (Exception ex)
            {
                tran.Rollback();
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally
            {
                conn.Close();
            }
            return bSucc;

        }

        /// <summary>
        /// Same as ExecOraSql(string, string) without an explicit transaction.
        /// </summary>
        public bool ExecSysOraSql(string szOraCon, string strSql)
        {
            bool bSucc = false;
            OracleConnection conn = GetOraConn(szOraCon);
            if (conn == null) return bSucc;

            conn.Open();
            OracleCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            try
            {
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
                bSucc = true;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally
            {
                conn.Close();
            }
            return bSucc;

        }
        /// <summary>
        /// Shared by every method without a connection-string parameter; it must be closed between
        /// their calls.
        /// </summary>
        private OracleConnection oraConnection;

        /// <summary>
        /// Public and writable; changing szOraConn later affects ExecOraSql(string) but not
        /// oraConnection, which keeps the string it was built with.
        /// </summary>
        public string szOraConn;
        public string szOleConn;
    }
}
