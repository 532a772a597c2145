/*
 * Static helpers that run SQL against a SQLite file located by joining the application base
 * directory with the "SqLiteConn" configured connection string. Each public method gets a new
 * unopened connection from GetSQLiteConnection and passes it through PrepareCommand, which opens
 * it and binds the text, a 30 second timeout and the parameters. The method then runs the command,
 * and most of them dispose the connection before returning. ExecuteReader instead hands the
 * connection to the reader it returns. ExecuteDataRow and ExecuteDataTable are built on
 * ExecuteDataset, and ExecutePager can call ExecuteScalar for a count before it fills one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Configuration;

namespace EVTARIA.Service.MultiMix.DataAccess.DBUtility
{
    public class SqliteHelper
    {
        /// <summary>
        /// The configured value is appended to BaseDirectory with no separator added, so it is read
        /// as a file path relative to the application folder. FailIfMissing=false lets SQLite
        /// create an empty database file when none exists, and Pooling=true lets disposed
        /// connections return to a pool. The connection is returned unopened.
        /// </summary>
        public static SQLiteConnection GetSQLiteConnection()
        {
            // 数据库文件
            string DBFile = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.ConnectionStrings["SqLiteConn"].ConnectionString;
            // 数据库连接字符串
            string connectionStr = string.Format("Data Source={0};Pooling=true;FailIfMissing=false", DBFile);
            SQLiteConnection cnn = new SQLiteConnection(connectionStr);
            return cnn;
        }

        /// <summary>
        /// Builds the same string as GetSQLiteConnection without creating a connection, so the two
        /// must be changed together.
        /// </summary>
        public static string GetSQLiteConnectionstr()
        {
            // 数据库文件
            string DBFile = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.ConnectionStrings["SqLiteConn"].ConnectionString;
            // 数据库连接字符串
            string connectionStr = string.Format("Data Source={0};Pooling=true;FailIfMissing=false", DBFile);
            return connectionStr;
        }

        #region Private Methods

        /// <summary>
        /// 预处理sql语句
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, string cmdText, params SQLiteParameter[] p)
        {
            // The connection is opened only when not already open, so a caller may pass one that
            // is open.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            // Clearing stops parameters left from an earlier use of the same command from being
            // added twice alongside p.
            cmd.Parameters.Clear();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 30;

            // A call that passes no parameters gets an empty array; null arrives only when a
            // caller passes null explicitly.
            if (p != null)
            {
                cmd.Parameters.AddRange(p);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 获取数据集，返回DataSet
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataset(string cmdText, params SQLiteParameter[] p)
        {
            DataSet ds = new DataSet();
            // The two using statements share one block, so the connection is disposed before the
            // command. Because Fill runs on a connection that PrepareCommand already opened, the
            // adapter leaves it open and the using closes it.
            using (SQLiteCommand cmd = new SQLiteCommand())

            //using里从链接池取一个链接，使用完后自动放回池中。
            using (SQLiteConnection conn = SqliteHelper.GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);

                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                da.Fill(ds);
            }

            return ds;
        }

        /// <summary>
        /// 获取一行数据，返回DataRow
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static DataRow ExecuteDataRow(string cmdText, params SQLiteParameter[] p)
        {
            DataSet ds = SqliteHelper.ExecuteDataset(cmdText, p);
            // Returns null when the query yields no rows or no table.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            else
                return null;

        }

        /// <summary>
        /// 获取数据集，返回DataTable
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string cmdText, params SQLiteParameter[] p)
        {
            DataSet ds = SqliteHelper.ExecuteDataset(cmdText, p);
            // When there are no rows, a new DataTable with no columns is returned instead of the
            // queried one, so callers never see null but also get no schema.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0];
            else
                return new DataTable();

        }

        /// <summary>
        /// 执行sql,返回影响行数
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string cmdText, params SQLiteParameter[] p)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())

            using (SQLiteConnection conn = SqliteHelper.GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);

                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行sql,返回IDataReader
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static SQLiteDataReader ExecuteReader(string cmdText, params SQLiteParameter[] p)
        {
            SQLiteCommand cmd = new SQLiteCommand();

            SQLiteConnection conn = SqliteHelper.GetSQLiteConnection();

            try
            {
                PrepareCommand(cmd, conn, cmdText, p);

                // With CommandBehavior.CloseConnection, disposing the reader closes the
                // connection, so the caller must dispose the reader or the connection stays open.
                SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch (Exception)
            {
                // On failure no reader exists to close the connection, so it is closed here before
                // the exception is rethrown.
                conn.Close();
                throw;
            }
        }


        /// <summary>
        /// 执行sql语句,返回第一行第一列的值
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string cmdText, params SQLiteParameter[] p)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())

            using (SQLiteConnection conn = SqliteHelper.GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);

                // ADO.NET ExecuteScalar gives null when there is no row and DBNull when the first
                // column is NULL. Callers in this document test only for null.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行SQL语句并且分页,返回DataSet
        /// 
        ///用法：
        /// sql语句：
        ///string cmdtext = "select * from demo where id><@id";
        ///string countText = "select count(1) from demo where id><@id";
        /// 
        /// int total = 12;
        ///DataSet ds = SqliteHelper.ExecutePager(ref total,page,rows,cmdtext,countText,new SQLiteParameter("@id","2"));
        /// </summary>
        /// <param name="recordCount">输出，数据集的总数</param>
        /// <param name="pageIndex">输入，当前页码</param>
        /// <param name="pageSize">输入，每页的数据量</param>
        /// <param name="cmdText">输入，用于获取数据列表的Sql语句</param>
        /// <param name="countText">输入，用于查询数据集总数的sql语句</param>
        /// <param name="p">可变参数，Sql语句参数</param>
        /// <returns></returns>
        public static DataSet ExecutePager(ref int recordCount, int pageIndex, int pageSize, string cmdText, string countText, params SQLiteParameter[] p)
        {
            // A negative recordCount asks for the total, and the count query gets the same
            // parameter objects. Any value of zero or more is kept as passed, and the count query
            // is skipped.
            if (recordCount < 0)
            {
                recordCount = int.Parse(ExecuteScalar(countText, p).ToString());
            }
            DataSet ds = new DataSet();

            using (SQLiteCommand cmd = new SQLiteCommand())

            using (SQLiteConnection conn = SqliteHelper.GetSQLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);

                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                da.Fill(ds, (pageIndex - 1) * pageSize, pageSize, "result");
            }
            return ds;
        }
        #endregion


    }
}
