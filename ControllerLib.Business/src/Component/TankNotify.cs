namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 一个料桶（料仓）的实时状态
    /// </summary>
    public class TankNotify
    {
        public TankNotify(int channelType, int bucketNo)
        {
            ChannelType = channelType;
            BucketNo = bucketNo;
        }

        /// <summary>
        /// 桶锁打开
        /// </summary>
        public bool BucketLock { get; set; }
        public string BucketStock { get; set; }
        public bool LowLevel { get; set; }
        /// <summary>
        /// 通道类型 1/2
        /// </summary>
        public int ChannelType { get; }
        /// <summary>
        /// PLC 桶号
        /// </summary>
        public int BucketNo { get; }
    }
}
