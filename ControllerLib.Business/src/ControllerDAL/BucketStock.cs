/*
 * Reads bucket stock from t_MFG_Bucket, either for every bucket with its material name or for one
 * machine's buckets limited by channel type. A null quantity is reported as 0.
 */
using dbHelper;
using System.Data;
using System.Data.SqlClient;

namespace ControllerDAL
{
    /// <summary>
    /// 料仓（料桶）库存
    /// </summary>
    public class BucketStock
    {
        DB db;

        public BucketStock()
        { db = new DB(); }

        public BucketStock(string connectionString)
        { db = new DB(connectionString, null); }

        public DataTable GetBucketStock()
        {
            // The left join keeps buckets whose material has no row in t_MFG_Material; PartName is
            // then null.
            return db.ExecuteDataTable(@"select b.AreaNo, b.BucketNo, b.MaterialNo, m.MaterialName PartName, isnull(b.Qty, 0) Qty2
                from t_MFG_Bucket b left join t_MFG_Material m on m.MaterialNo = b.MaterialNo
                order by b.AreaNo, b.BucketNo");
        }

        /// <summary>
        /// 本机台料桶库存（通道类型、PLC 桶号）
        /// </summary>
        public DataTable GetTanksAndQty(int machineId, int channelTypeCount)
        {
            // Channel types up to the given count are returned; for example 1 gives only channel 1
            // buckets and 2 gives both.
            return db.ExecuteDataTable(@"select ChannelType, PlcBucketNo, isnull(Qty, 0) Qty from t_MFG_Bucket
                where MachineID = @machineId and ChannelType <= @n order by ChannelType, PlcBucketNo", new SqlParameter("@machineId", machineId), new SqlParameter("@n", channelTypeCount));
        }
    }
}
