/*
 * Inserts alarm records into t_SYS_AlarmLog, with the server's time as AlarmTime. The static
 * overload takes a DB, so other data classes such as D_BarcodeScanning can write alarms through
 * their own connection.
 */
using dbHelper;

namespace ControllerDAL
{
    /// <summary>
    /// 报警记录
    /// </summary>
    public class SysAlarmLog
    {
        DB db;

        public SysAlarmLog()
        { db = new DB(); }

        public SysAlarmLog(string connectionString)
        { db = new DB(connectionString, null); }

        public void AddAlarmLog(ControllerModel.SysAlarmModel m)
        {
            AddAlarmLog(db, m);
        }

        internal static void AddAlarmLog(DB db, ControllerModel.SysAlarmModel m)
        {
            db.ExecuteNonQuery(@"insert into t_SYS_AlarmLog (AlarmTime, MachineID, AlarmGroup, AlarmCode, AlarmNote, AlarmMsg, WorkOrderNo, Batch)
                values (getdate(), @machineId, @group, @code, @note, @msg, @no, @batch)",
                new System.Data.SqlClient.SqlParameter("@machineId", m.MachineID),
                new System.Data.SqlClient.SqlParameter("@group", (object)m.AlarmGroup ?? System.DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@code", (object)m.AlarmCode ?? System.DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@note", (object)m.AlarmNote ?? System.DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@msg", (object)m.AlarmMsg ?? System.DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@no", (object)m.WorkOrderNo ?? System.DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@batch", m.Batch));
        }
    }
}
