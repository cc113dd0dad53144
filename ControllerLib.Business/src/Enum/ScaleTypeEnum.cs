namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 配料秤类型枚举
    /// </summary>
    public enum ScaleTypeEnum
    {
        /// <summary>
        /// 母料秤
        /// </summary>
        RubberScale,
        /// <summary>
        /// 主秤
        /// </summary>
        HostScale,
        /// <summary>
        /// 副秤
        /// </summary>
        DeputyScale,
        /// <summary>
        /// 液体秤
        /// </summary>
        LiquidScale,
    }
}
