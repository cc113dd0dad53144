namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 工单生产枚举
    /// </summary>
    public enum WorkOrderProductionEnum
    {
        /// <summary>
        /// 缺省状态
        /// </summary>
        Default,

        /// <summary>
        /// 等待生产
        /// </summary>
        WaitProduction,

        /// <summary>
        /// 生产中
        /// </summary>
        InProduction,
    }
}
