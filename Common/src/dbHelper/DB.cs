/*
 * Wraps SQL Server access behind one connection string that is built once from a format template.
 * Each call opens its own connection. Most calls close it before returning. ExecuteReader is the
 * exception: it hands the open connection to the returned reader. Query results come back as a
 * table, an affected-row count or a single value. A batch of statements can also run in one
 * transaction, which reports success as a bool and logs failures.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace dbHelper
{
    /// <summary>
    /// SQL Server 访问
    /// connstring 为格式串：{0} = 数据库地址，{1} = 连接超时
    /// </summary>
    public class DB
    {
        private readonly string connectionString;

        /// <summary>
        /// 程序配置（appSettings）中的 connstring、DBIP
        /// </summary>
        public DB() : this(ConfigurationManager.AppSettings["connstring"], ConfigurationManager.AppSettings["DBIP"])
        {
        }

        public DB(string connStr, string dbIp)
        {
            // Fills {0} with the database address and {1} with a fixed 15; for example "Data
            // Source={0};Connect Timeout={1}" with DBHOST becomes "Data Source=DBHOST;Connect
            // Timeout=15".
            connectionString = string.Format(connStr, dbIp, 15);
        }

        /// <summary>
        /// The parameters are added to this command's collection, so a SqlParameter object cannot
        /// be passed again to a later call; build fresh ones each time.
        /// </summary>
        private SqlCommand Command(SqlConnection conn, string sql, SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }

        public SqlDataReader ExecuteReader(string sql)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();
                // CloseConnection ties the connection's lifetime to the reader, so the caller must
                // close or dispose the reader to release it.
                return new SqlCommand(sql, conn).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // Only a failed open or execute reaches here; the connection is closed before
                // rethrowing so it does not leak.
                conn.Close();
                throw;
            }
        }

        public DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter da = new SqlDataAdapter(Command(conn, sql, parameters)))
            {
                DataTable dt = new DataTable();
                // Fill opens the closed connection itself and closes it afterwards, which is why
                // there is no explicit Open here.
                da.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 受影响的行数（多条语句时为总和）
        /// </summary>
        public int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return Command(conn, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 第一行第一列，无行时为 null
        /// </summary>
        public object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return Command(conn, sql, parameters).ExecuteScalar();
            }
        }

        /// <summary>
        /// 在一个事务中执行全部语句（跳过空语句）：提交返回 true，回滚返回 false
        /// </summary>
        public bool ExecuteSqlTran_1(ArrayList sqlList)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    foreach (object sql in sqlList)
                    {
                        // Null, empty and whitespace-only entries are skipped; an empty list
                        // commits an empty transaction and returns true.
                        if (sql != null && !string.IsNullOrWhiteSpace(sql.ToString()))
                        {
                            SqlCommand cmd = new SqlCommand(sql.ToString(), conn, tran);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failing statement undoes every earlier statement in the list, and the
                    // error is logged instead of thrown.
                    Common.Log.GetIns().WriteErrorLog(ex);
                    tran.Rollback();
                    return false;
                }
            }
        }
    }
}
