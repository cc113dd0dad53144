/*
 * Writes batch completion rows into t_MFG_WeighingRecord, which the production reports read.
 */
using dbHelper;
using System.Data.SqlClient;

namespace ControllerDAL
{
    /// <summary>
    /// 称量记录（生产统计报表读取）
    /// </summary>
    public class WeighingRecord
    {
        DB db;

        public WeighingRecord()
        { db = new DB(); }

        public WeighingRecord(string connectionString)
        { db = new DB(connectionString, null); }

        /// <summary>
        /// 工单批次完成：有效、无误差的一条称量记录
        /// </summary>
        public void AddWorkOrderCompletion(ControllerModel.WorkOrderCompletionModel m)
        {
            // Each completion is stored as valid and without error, stamped with the server's
            // time.
            db.ExecuteNonQuery("insert into t_MFG_WeighingRecord (WorkOrderNo, Batch, WeighTime, IsValid, IsError) values (@no, @batch, getdate(), 1, 0)",
                new SqlParameter("@no", m.WorkOrderNo), new SqlParameter("@batch", m.Batch));
        }
    }
}
