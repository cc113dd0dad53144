namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 称重枚举
    /// </summary>
    public enum MeteringEnum
    {
        /// <summary>
        /// 等待计量
        /// </summary>
        WaitMetering,

        /// <summary>
        /// 计量中
        /// </summary>
        Metering,

        /// <summary>
        /// 计量完成
        /// </summary>
        MeteringComplete,
    }
}
