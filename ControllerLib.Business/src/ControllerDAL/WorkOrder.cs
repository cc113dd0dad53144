/*
 * Reads and changes work orders in t_MFG_WorkOrder for the current machine. It loads recipe lines
 * for unfinished orders, lists orders up to a state, sets state and finished batch count, and
 * handles orders waiting to jump the queue. Most queries filter on MachineAttribute.MachineID.
 * GetWorkOrder instead takes the machine as an argument. Orders run by Sequence and then id, and
 * the jump logic rewrites Sequence so a flagged order moves ahead of a chosen one.
 */
using ControllerLib.Business.Component;
using dbHelper;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ControllerDAL
{
    /// <summary>
    /// 工单：状态 1 等待（或中止），2 生产中，3 完成；BatchNum 为已完成批次
    /// </summary>
    public class WorkOrder
    {
        DB db;

        public WorkOrder()
        { db = new DB(); }

        public WorkOrder(string connectionString)
        { db = new DB(connectionString, null); }

        /// <summary>
        /// 本机台未完成工单的配方明细（按排队顺序、秤、段次、顺序）
        /// </summary>
        public DataSet GetWorkOrder(string[] lines, int machineId)
        {
            return GetWorkOrder(lines, machineId, null);
        }

        /// <summary>
        /// smallType 不为空时只取该物料类型
        /// </summary>
        public DataSet GetWorkOrder(string[] lines, int machineId, string smallType)
        {
            // One parameter per line is named @line0, @line1 and so on, matching the placeholders
            // built into the IN list below.
            SqlParameter[] parameters = lines.Select((l, i) => new SqlParameter("@line" + i, l))
                .Concat(new[] { new SqlParameter("@machineId", machineId), new SqlParameter("@smallType", (object)smallType ?? System.DBNull.Value) }).ToArray();
            // CurrentBatch is the next batch to make: BatchNum 3 gives 4. Inner joins drop orders
            // without a formula or formula details.
            string sql = @"select w.LineID [LineNo], w.BU_Code, w.WorkOrderNo, w.TargetBatchNum Batch, w.BatchNum + 1 CurrentBatch,
                    f.FormulaCode FormulaNo, f.FormulaName, d.ScaleNo, d.Section, d.Interval, d.MaterialNo, m.MaterialName, m.MaterialType,
                    d.AreaNo, d.BarrelNo, d.ConduitNo, d.ChannelNo, d.SetValue, d.Speed, d.[Drop], d.StopValue, d.OverproofUp, d.OverproofDown, d.Inch,
                    d.Sequence, d.BucketNo, d.BucketGroupNo
                from t_MFG_WorkOrder w
                inner join t_MFG_Formula f on f.GUID = w.FormulaGUID
                inner join t_MFG_FormulaDetail d on d.FormulaGUID = w.FormulaGUID
                left join t_MFG_Material m on m.MaterialNo = d.MaterialNo
                where w.OrderState <> 3 and w.MachineID = @machineId and w.LineID in (" + string.Join(",", lines.Select((l, i) => "@line" + i)) + @")
                    and (@smallType is null or m.MaterialType = @smallType)
                order by w.Sequence, w.id, d.ScaleNo, d.Section, d.Sequence";
            DataSet ds = new DataSet();
            // The DataSet always holds exactly this one table.
            ds.Tables.Add(db.ExecuteDataTable(sql, parameters));
            return ds;
        }

        /// <summary>
        /// 工单号为空时：本机台生产中的工单全部改回等待
        /// </summary>
        public void UpdateWorkOrderState(string workOrderNo, int orderState)
        {
            // With an empty number, every order of this machine in state 2 gets orderState. With a
            // number, only that order is changed, whatever its machine.
            if (string.IsNullOrEmpty(workOrderNo))
                db.ExecuteNonQuery("update t_MFG_WorkOrder set OrderState = @state where MachineID = @machineId and OrderState = 2",
                    new SqlParameter("@state", orderState), new SqlParameter("@machineId", MachineAttribute.MachineID));
            else
                db.ExecuteNonQuery("update t_MFG_WorkOrder set OrderState = @state where WorkOrderNo = @no",
                    new SqlParameter("@state", orderState), new SqlParameter("@no", workOrderNo));
        }

        public void UpdateWorkOrderFinishBatch(string workOrderNo, int batch)
        {
            // BatchNum is overwritten, not incremented, so passing 5 makes GetWorkOrder report
            // CurrentBatch 6.
            db.ExecuteNonQuery("update t_MFG_WorkOrder set BatchNum = @batch where WorkOrderNo = @no",
                new SqlParameter("@batch", batch), new SqlParameter("@no", workOrderNo));
        }

        /// <summary>
        /// 工单计划：本机台状态不大于 maxState 的工单
        /// </summary>
        public DataTable GetWorkOrderList(int maxState)
        {
            // isnull applies only to the selected columns; the filter uses the raw OrderState, so
            // orders with a NULL state are never listed. maxState 2 returns waiting and
            // in-production orders.
            return db.ExecuteDataTable(@"select w.WorkOrderNo, f.FormulaCode ProductNo, isnull(w.TargetBatchNum, 0) TargetBatchNum, isnull(w.BatchNum, 0) BatchNum,
                    isnull(w.OrderState, 0) OrderState, isnull(w.OrderWeight, 0) OrderWeight, isnull(w.FinishWeight, 0) FinishWeight, w.LineID
                from t_MFG_WorkOrder w left join t_MFG_Formula f on f.GUID = w.FormulaGUID
                where w.MachineID = @machineId and w.OrderState <= @maxState
                order by w.Sequence, w.id", new SqlParameter("@machineId", MachineAttribute.MachineID), new SqlParameter("@maxState", maxState));
        }

        /// <summary>
        /// 有等待插单的工单
        /// </summary>
        public bool CanJumpOrderQueue()
        {
            // Relies on GetJumpWorkOrderNo returning "" when there is none.
            return GetJumpWorkOrderNo() != "";
        }

        /// <summary>
        /// 等待插单的工单号，没有时为空
        /// </summary>
        public string GetJumpWorkOrderNo()
        {
            object no = db.ExecuteScalar(@"select top 1 WorkOrderNo from t_MFG_WorkOrder
                where MachineID = @machineId and OrderState = 1 and JumpFlag = 1 order by Sequence, id", new SqlParameter("@machineId", MachineAttribute.MachineID));
            // No row gives null from ExecuteScalar and becomes "", which CanJumpOrderQueue tests
            // for.
            return no == null ? "" : no.ToString();
        }

        /// <summary>
        /// 插单：jWorkOrderNo 排到 workOrderNo 之前，清除插单标记
        /// </summary>
        public void UpdateJumpState(string workOrderNo, string jWorkOrderNo)
        {
            // Example: A (workOrderNo) at 5, B at 6, J (jWorkOrderNo) at 9. The first update moves
            // A to 6 and B to 7, skipping J. The second reads A's new 6 and sets J to 5. The order
            // of the statements matters, since J's value comes from A after the shift.
            db.ExecuteNonQuery(@"update t_MFG_WorkOrder set Sequence = Sequence + 1
                where MachineID = @machineId and WorkOrderNo <> @jno and Sequence >= (select Sequence from t_MFG_WorkOrder where WorkOrderNo = @no)
                update t_MFG_WorkOrder set JumpFlag = 0, Sequence = (select Sequence - 1 from t_MFG_WorkOrder where WorkOrderNo = @no) where WorkOrderNo = @jno",
                new SqlParameter("@machineId", MachineAttribute.MachineID), new SqlParameter("@no", workOrderNo), new SqlParameter("@jno", jWorkOrderNo));
        }
    }
}
