/*
 * Subclasses dbHelper.DB without changes, so the same database access is available under this
 * namespace.
 */
namespace MenuRole.DBHelper
{
    /// <summary>
    /// 插件使用的数据库访问名称，即 dbHelper.DB
    /// </summary>
    public class DB : dbHelper.DB
    {
        public DB(string connStr, string dbIp) : base(connStr, dbIp) { }
    }
}
