/*
 * Checks a scanned material barcode and lists the machine buckets its material may go into. It
 * records a barcode's quantity into a bucket and writes alarm records through the shared
 * SysAlarmLog helper. The checks and the booking are separate calls, so callers check first and
 * then book.
 */
using dbHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ControllerDAL
{
    /// <summary>
    /// 条码防呆：物料条码检查、入桶
    /// </summary>
    public class D_BarcodeScanning
    {
        DB db;

        public D_BarcodeScanning()
        { db = new DB(); }

        public D_BarcodeScanning(string connectionString)
        { db = new DB(connectionString, null); }

        /// <summary>
        /// 条码可投入的本机台料桶；没有时 errorNo：91 无效条码，92 无对应桶号，93 条码重复，94 条码过期
        /// </summary>
        public List<ControllerModel.BarcodeScanningModel> IsValidBarcode(string barcode, ref int errorNo, int machineId, string scaleType, string barcodeCheckingType, bool materialNeedExpDate)
        {
            List<ControllerModel.BarcodeScanningModel> list = new List<ControllerModel.BarcodeScanningModel>();
            // Only the first matching row is used if a barcode appears more than once.
            DataTable dt = db.ExecuteDataTable("select MaterialNo, ExpDate, BookTime from t_MFG_MaterialBarcode where Barcode = @barcode", new SqlParameter("@barcode", barcode));
            // The checks run in this order and the first failure wins: a booked barcode that is
            // also expired gives 93, not 94. On success errorNo is not written, so the caller must
            // reset it before the call.
            if (dt.Rows.Count == 0)
                errorNo = 91;
            else if (dt.Rows[0]["BookTime"] != DBNull.Value)
                errorNo = 93;
            else if (materialNeedExpDate && (dt.Rows[0]["ExpDate"] == DBNull.Value || (DateTime)dt.Rows[0]["ExpDate"] < DateTime.Now))
                errorNo = 94;
            else
            {
                foreach (DataRow row in db.ExecuteDataTable("select PlcBucketNo, ChannelType, BucketNo from t_MFG_Bucket where MachineID = @machineId and MaterialNo = @materialNo order by ChannelType, PlcBucketNo",
                    new SqlParameter("@machineId", machineId), new SqlParameter("@materialNo", dt.Rows[0]["MaterialNo"])).Rows)
                {
                    // PlcBucketNo goes to BucketNo for the PLC, and the database BucketNo is kept
                    // as text in BucketNo2.
                    list.Add(new ControllerModel.BarcodeScanningModel() { BucketNo = Convert.ToInt32(row["PlcBucketNo"]), ChannelType = Convert.ToInt32(row["ChannelType"]), BucketNo2 = row["BucketNo"].ToString() });
                }
                // Whenever errorNo is set, the returned list is empty.
                if (list.Count == 0) errorNo = 92;
            }
            return list;
        }

        public void AddAlarmLog(ControllerModel.SysAlarmModel m)
        {
            SysAlarmLog.AddAlarmLog(db, m);
        }

        /// <summary>
        /// 条码入桶：记录桶号、操作员、时间，桶库存加上条码数量
        /// </summary>
        public void AddBarcodeToBucket(ControllerModel.MaterialBarcodeModel m, int machineId)
        {
            // Two statements run in one batch, stock first: the quantity is added only while
            // BookTime is still null, so bucket 10 plus barcode 25 gives 35, and booking the same
            // barcode again adds 0. Swapping the statements would stamp BookTime first, so nothing
            // would ever be added.
            db.ExecuteNonQuery(@"update t_MFG_Bucket set Qty = isnull(Qty, 0) + isnull((select Qty from t_MFG_MaterialBarcode where Barcode = @barcode and BookTime is null), 0)
                    where MachineID = @machineId and BucketNo = @bucketNo
                update t_MFG_MaterialBarcode set BucketNo = @bucketNo, op1 = @op1, MachineID = @machineId, BookTime = getdate() where Barcode = @barcode",
                new SqlParameter("@barcode", m.Barcode), new SqlParameter("@bucketNo", m.BucketNo), new SqlParameter("@op1", m.op1), new SqlParameter("@machineId", machineId));
        }
    }
}
