/*
 * One scale's part in a section discharge; Dispose clears the two status flags for the next batch
 * and keeps ScaleType and Interval.
 */
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 段次排料中一台秤的状态
    /// </summary>
    public class ScaleDischargeModel
    {
        public ScaleTypeEnum ScaleType { get; set; }
        /// <summary>
        /// 备妥
        /// </summary>
        public bool KeepReady { get; set; }
        public bool DischargeComplete { get; set; }
        public int Interval { get; set; }

        /// <summary>
        /// 下一批次复用：只复位状态，保留秤类型
        /// </summary>
        public void Dispose()
        {
            KeepReady = false;
            DischargeComplete = false;
        }
    }
}
