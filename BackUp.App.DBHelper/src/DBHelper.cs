/*
 * Runs SQL text or caller-built SqlCommand objects over one shared SqlConnection kept in Cnn, and
 * returns tables, data sets, readers, scalar strings or nothing. Most paths go through OpenCnn,
 * which creates the connection on first use and reopens it when closed. On success the fill,
 * non-query and scalar methods end with CloseCnn, which disposes the connection and clears Cnn so
 * the next call starts fresh. Non-query and scalar calls run inside a local transaction that is
 * committed on success and rolled back on failure. Errors caught in these methods are rethrown as
 * a plain Exception carrying only the original message.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace BackUp.App.DBHelper
{
    /// <summary>
    /// Veritabanı işlemlerinin bulunduğu sınıf.
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// Shared connection for the methods below; OpenCnn creates it lazily and CloseCnn sets it
        /// back to null, so a completed fill, non-query or scalar call leaves no connection held.
        /// </summary>
        SqlConnection Cnn;
        SqlCommand sq;
        public string sConnectionString = "";
        /// <summary>
        /// Timeout in seconds, applied through SqlCommand.CommandTimeout; the initializer also
        /// covers the SqlCommand constructor, which does not assign it.
        /// </summary>
        int SQLCommandTimeout = 240;

        #region PUBLIC METHODS

        /// <summary>
        /// Constructor metodu.
        /// </summary>
        /// <param name="con">ConnectionString sınıfı.</param> 
        public DBHelper(ConnectionString con)
        {
            // The string is only copied here; no connection is opened until OpenCnn runs.
            this.sConnectionString = con.Connection;
            SQLCommandTimeout = 240;
        }

        /// <summary>
        /// Constructor metodu.
        /// </summary>
        /// <param name="sq">SqlCommand sınıfı.</param> 
        public DBHelper(SqlCommand sq)
        {
            this.sq = sq;
            // Adopts the command's connection as Cnn, so OpenCnn opens that object instead of
            // building one; sConnectionString keeps its initial value.
            this.Cnn = sq.Connection;
        }

        /// <summary>
        /// Veritabanı bağlantısını açan metot.
        /// </summary>
        public void OpenCnn()
        {
            // A new connection is built only when none exists, such as on first use or after
            // CloseCnn.
            if (Cnn == null)
            {
                Cnn = new SqlConnection(sConnectionString);
            }

            // Reopens an existing closed connection, for instance one closed by a reader created
            // with CommandBehavior.CloseConnection; an open connection is left as is.
            if (Cnn.State != ConnectionState.Open)
                Cnn.Open();
        }

        /// <summary>
        /// Veritabanı bağlantısını kapatan metot.
        /// </summary>
        public void CloseCnn()
        {
            // Expects Cnn to be set; clearing it afterwards makes the next OpenCnn create a new
            // SqlConnection from sConnectionString.
            Cnn.Close();
            Cnn.Dispose();
            Cnn = null;
        }

        /// <summary>
        /// SQL Commandı oluşturan metot.
        /// </summary>
        /// <returns>SqlCommand</returns>
        public SqlCommand CreateSqlCommand(string sSQL)
        {
            SqlCommand SqlCMD = null;
            try
            {
                // The returned command is bound to an open Cnn, which stays open until CloseCnn
                // runs in the calling method or the caller's code.
                OpenCnn();
                SqlCMD = new SqlCommand(sSQL, Cnn);
                SqlCMD.CommandTimeout = SQLCommandTimeout;
            }
            catch (Exception ex)
            {
                // Rethrowing with only the message means callers see a plain Exception, not the
                // original SqlException type.
                throw new Exception(ex.Message);
            }
            return SqlCMD;
        }

        /// <summary>
        /// SqlDataAdapter oluşturan metot.
        /// </summary>
        /// <returns>SqlDataAdapter</returns>
        public SqlDataAdapter CreateSqlAdapter(SqlCommand SqlCMD)
        {
            SqlDataAdapter adp = null;
            try
            {
                OpenCnn();
                // Rebinds the caller's command to Cnn whatever connection it carried before, then
                // applies SQLCommandTimeout.
                SqlCMD.Connection = Cnn;
                SqlCMD.CommandTimeout = SQLCommandTimeout;
                adp = new SqlDataAdapter(SqlCMD);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return adp;
        }

        /// <summary>
        /// SqlDataAdapter oluşturan metot.
        /// </summary>
        /// <param name="sSQL">SQL parametresi olarak gönderilebilir.</param> 
        /// <returns>SqlDataAdapter</returns>
        public SqlDataAdapter CreateSqlAdapter(string sSQL)
        {
            SqlDataAdapter adp = null;
            try
            {
                OpenCnn();
                // The adapter builds its own select command here, which keeps SqlCommand's default
                // timeout instead of SQLCommandTimeout.
                adp = new SqlDataAdapter(sSQL, Cnn);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return adp;
        }

        /// <summary>
        /// DataTable oluşturan metot.
        /// </summary>
        /// <param name="sSQL">SQL parametresi olarak gönderilebilir.</param>  
        /// <returns>DataTable</returns>
        public DataTable CreateDataTable(string sSQL)
        {
            DataTable dt = new DataTable();
            try
            {
                // CreateSqlCommand opens Cnn and CreateSqlAdapter reuses it, so Fill runs on an
                // already open connection and leaves it open; CloseCnn then disposes it.
                SqlCommand sqlCommand = CreateSqlCommand(sSQL);
                SqlDataAdapter sqlDataAdapter = CreateSqlAdapter(sqlCommand);

                sqlDataAdapter.Fill(dt);
                CloseCnn();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// DataTable oluşturan metot.
        /// </summary>
        /// <param name="SqlCMD">SqlCommand parametresi olarak gönderilebilir.</param>  
        /// <returns>DataTable</returns>
        public DataTable CreateDataTable(SqlCommand SqlCMD)
        {
            DataTable dt = new DataTable();
            // The command may arrive with any connection, since CreateSqlAdapter rebinds it to Cnn
            // and sets the timeout again.
            SqlCMD.CommandTimeout = SQLCommandTimeout;
            try
            {
                SqlDataAdapter sqlDataAdapter = CreateSqlAdapter(SqlCMD);
                sqlDataAdapter.Fill(dt);
                CloseCnn();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
            return dt;
        }

        /// <summary>
        /// DataTable oluşturan metot.
        /// </summary>
        /// <param name="SqlCMD">SqlCommand parametresi olarak gönderilebilir.</param>  
        /// <returns>DataTable</returns>
        public DataTable CreateDataTable2(SqlCommand SqlCMD)
        {
            DataTable dt = new DataTable();
            SqlCMD.CommandTimeout = SQLCommandTimeout;
            try
            {
                // ROWNUM is added before Fill so it becomes the first column and each loaded row
                // takes the next value; a query returning three rows yields ROWNUM 1, 2 and 3
                // beside its own columns.
                DataColumn rn = new DataColumn("ROWNUM", typeof(System.Int32));
                rn.AutoIncrement = true;
                rn.AutoIncrementSeed = 1;
                rn.AutoIncrementStep = 1;
                rn.ReadOnly = true;
                dt.Columns.Add(rn);
                SqlDataAdapter sqlDataAdapter = CreateSqlAdapter(SqlCMD);
                sqlDataAdapter.Fill(dt);
                CloseCnn();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
            return dt;
        }

        /// <summary>
        /// DataSet oluşturan metot.
        /// </summary>
        /// <param name="sSQL">SQL parametresi olarak gönderilebilir.</param>  
        /// <returns>DataSet</returns>
        public DataSet CreateDataSet(string sSQL)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCommand sqlCommand = CreateSqlCommand(sSQL);
                SqlDataAdapter sqlDataAdapter = CreateSqlAdapter(sqlCommand);
                // Fill on a DataSet adds one table per result set, named Table, Table1 and so on,
                // so a batch of two SELECT statements gives two tables.
                sqlDataAdapter.Fill(ds);
                CloseCnn();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }

        /// <summary>
        /// DataSet oluşturan metot.
        /// </summary>
        /// <param name="SqlCMD">SqlCommand parametresi olarak gönderilebilir.</param>  
        /// <returns>DataSet</returns>
        public DataSet CreateDataSet(SqlCommand SqlCMD)
        {
            DataSet ds = new DataSet();
            SqlCMD.CommandTimeout = SQLCommandTimeout;
            try
            {
                SqlDataAdapter sqlDataAdapter = CreateSqlAdapter(SqlCMD);
                sqlDataAdapter.Fill(ds);
                CloseCnn();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }

        /// <summary>
        /// SqlDataReader oluşturan metot.
        /// </summary>
        /// <param name="sSQL">SQL parametresi olarak gönderilebilir.</param>  
        /// <returns>SqlDataReader</returns>
        public SqlDataReader CreateSqlDataReader(string sSQL)
        {
            SqlDataReader dr = null;
            try
            {
                if (dr != null)
                    if (!dr.IsClosed)
                        dr.Dispose();
                // With CloseConnection, closing the returned reader also closes Cnn; Cnn is not
                // cleared, so the next OpenCnn reopens the same object. The reader holds the open
                // connection until the caller closes it.
                dr = CreateSqlCommand(sSQL).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return dr;
        }

        /// <summary>
        /// SqlDataReader oluşturan metot.
        /// </summary>
        /// <param name="cmd">SqlCommand parametresi olarak gönderilebilir.</param>  
        /// <returns>SqlDataReader</returns>
        public SqlDataReader CreateSqlDataReader(SqlCommand cmd)
        {
            SqlDataReader dr = null;
            try
            {
                // OpenCnn is not called and no timeout is set here, so cmd must already carry an
                // open connection, which closes together with the reader.
                dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return dr;
        }

        /// <summary>
        /// Bir sorgu hakkında hiçbirşey yapmadan çalıştıran metot.
        /// </summary>
        /// <param name="sSQL">SQL parametresi olarak gönderilebilir.</param>
        public void ExecuteNonQuery(string sSQL)
        {
            // CreateSqlCommand has already opened Cnn, and BeginTransaction needs an open
            // connection.
            SqlCommand sqlCommand = CreateSqlCommand(sSQL);
            sqlCommand.Connection = Cnn;
            SqlTransaction tran = Cnn.BeginTransaction();
            // SqlClient requires a command on a connection with a pending local transaction to be
            // enlisted in it, so the transaction is assigned before executing.
            sqlCommand.Transaction = tran;
            try
            {
                sqlCommand.ExecuteNonQuery();
                tran.Commit();
            }
            catch (Exception ex)
            {
                // A failure rolls the work back before rethrowing; finally then disposes the
                // connection on both paths.
                tran.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                CloseCnn();
            }
        }

        /// <summary>
        /// Bir sorgu hakkında hiçbirşey yapmadan çalıştıran metot.
        /// </summary>
        /// <param name="cmd">SqlCommand parametresi olarak gönderilebilir.</param>  
        public void ExecuteNonQuery(SqlCommand cmd)
        {
            // Opening first lets BeginTransaction run; the caller's command is moved onto Cnn
            // regardless of its own connection.
            OpenCnn();
            cmd.Connection = Cnn;
            cmd.CommandTimeout = SQLCommandTimeout;
            SqlTransaction tran = Cnn.BeginTransaction();
            cmd.Transaction = tran;
            try
            {
                cmd.ExecuteNonQuery();
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                CloseCnn();
            }
        }

        /// <summary>
        /// bir sorgu hakkında veri döndüren metot.
        /// </summary>
        /// <param name="sSQL">SQL parametresi olarak gönderilebilir.</param>
        /// <returns>string</returns>
        public string ExecuteScalar(string sSQL)
        {
            object obj = null;
            SqlCommand sqlCommand = CreateSqlCommand(sSQL);
            sqlCommand.Connection = Cnn;
            SqlTransaction tran = Cnn.BeginTransaction();
            sqlCommand.Transaction = tran;
            try
            {
                obj = sqlCommand.ExecuteScalar();
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                CloseCnn();
            }
            // Convert.ToString turns a null result (no rows) or DBNull into an empty string and
            // any other value into its text, so a count of 5 returns "5".
            obj = Convert.ToString(obj);
            if (obj == null)
            {
                obj = "";
            }
            return Convert.ToString(obj);
        }

        /// <summary>
        /// bir sorgu hakkında veri döndüren metot.
        /// </summary>
        /// <param name="cmd">SqlCommand parametresi olarak gönderilebilir.</param>  
        /// <returns>string</returns>
        public string ExecuteScalar(SqlCommand cmd)
        {
            string res = null;
            OpenCnn();
            cmd.Connection = Cnn;
            cmd.CommandTimeout = SQLCommandTimeout;
            SqlTransaction tran = Cnn.BeginTransaction();
            cmd.Transaction = tran;
            try
            {
                // Converted inside the try, before Commit, with the same empty-string result for
                // no row or a NULL value.
                res = Convert.ToString(cmd.ExecuteScalar());
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                CloseCnn();
            }
            return res;
        }

        #endregion

    }
}
