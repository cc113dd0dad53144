/*
 * Creates a named database on the connected server if it does not exist yet. It reports success as
 * true and logs any failure as a warning, returning false.
 */
using dbHelper;
using System;

namespace ControllerDAL
{
    public class D_Common
    {
        DB db;

        public D_Common()
        { db = new DB(); }

        public D_Common(string connectionString)
        { db = new DB(connectionString, null); }

        /// <summary>
        /// 创建过程数据库：已存在或创建成功返回 true
        /// </summary>
        public bool CreateProcessDataBase(string dbName)
        {
            try
            {
                // 数据库名不能作为参数，方括号转义后写入语句
                db.ExecuteNonQuery("if db_id(@name) is null CREATE DATABASE [" + dbName.Replace("]", "]]") + "]", new System.Data.SqlClient.SqlParameter("@name", dbName));
                return true;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.WARN);
                return false;
            }
        }
    }
}
