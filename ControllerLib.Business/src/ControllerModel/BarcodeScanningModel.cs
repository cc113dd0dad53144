namespace ControllerModel
{
    /// <summary>
    /// 条码可投入的桶
    /// </summary>
    public class BarcodeScanningModel
    {
        /// <summary>
        /// PLC 桶号
        /// </summary>
        public int BucketNo { get; set; }
        /// <summary>
        /// 通道类型 1/2
        /// </summary>
        public int ChannelType { get; set; }
        /// <summary>
        /// 数据库桶号
        /// </summary>
        public string BucketNo2 { get; set; }
    }
}
