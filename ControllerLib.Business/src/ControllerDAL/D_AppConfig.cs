/*
 * Reads application configuration rows, either from one group or from all groups, sorted by group
 * and then by serial number.
 */
using dbHelper;
using System.Data;
using System.Data.SqlClient;

namespace ControllerDAL
{
    /// <summary>
    /// 应用配置
    /// </summary>
    public class D_AppConfig
    {
        DB db;

        public D_AppConfig()
        { db = new DB(); }

        public D_AppConfig(string connectionString)
        { db = new DB(connectionString, null); }

        /// <summary>
        /// groupCode 为空时取全部
        /// </summary>
        public DataTable GetAppConfig(string groupCode)
        {
            // A null groupCode is sent as '' so the first condition matches every row; any other
            // value filters on GroupCode.
            return db.ExecuteDataTable(@"select id, GroupCode, ConfigItem, ConfigTitle, ConfigValue, SerialNumber, LanguageWordCode from t_SYS_AppConfig
                where @groupCode = '' or GroupCode = @groupCode order by GroupCode, SerialNumber", new SqlParameter("@groupCode", groupCode ?? ""));
        }
    }
}
