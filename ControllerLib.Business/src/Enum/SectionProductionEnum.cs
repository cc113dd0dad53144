namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 段次生产枚举
    /// </summary>
    public enum SectionProductionEnum
    {
        /// <summary>
        /// 等待称量
        /// </summary>
        WaitingMeasuring,

        /// <summary>
        /// 称量中
        /// </summary>
        InMeasurement,

        /// <summary>
        /// 完成
        /// </summary>
        Complete,
    }
}
