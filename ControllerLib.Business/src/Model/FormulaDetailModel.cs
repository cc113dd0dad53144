/*
 * One material row of a section, carrying the work order and formula identifiers together with the
 * dosing parameters for that material and where it comes from, so the same row serves both the
 * formula download and the work order query.
 */
namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 段次中的一种物料（也是工单查询的行）
    /// </summary>
    public class FormulaDetailModel
    {
        public string LineNo { get; set; }
        public string BU_Code { get; set; }
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public string FormulaName { get; set; }
        public int Batch { get; set; }
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 0 胶料秤，1 主秤，2 副秤，3 液体秤
        /// </summary>
        public int ScaleNo { get; set; }
        public int Section { get; set; }
        public int Interval { get; set; }
        public string MaterialNo { get; set; }
        public string MaterialName { get; set; }
        public string MaterialType { get; set; }
        public string AreaNo { get; set; }
        public string BarrelNo { get; set; }
        public string BucketNo { get; set; }
        public string BucketGroupNo { get; set; }
        public string ConduitNo { get; set; }
        public int ChannelNo { get; set; }
        /// <summary>
        /// SetValue through Inch, together with ChannelNo, ConduitNo and BucketNo, are the per-row
        /// points that ScaleEx.FormulaWrite sends; a default instance sends zeros and empty
        /// strings.
        /// </summary>
        public double SetValue { get; set; }
        public double Speed { get; set; }
        public double Drop { get; set; }
        public double StopValue { get; set; }
        public double OverproofUp { get; set; }
        public double OverproofDown { get; set; }
        public double Inch { get; set; }
        public int Sequence { get; set; }
    }
}
