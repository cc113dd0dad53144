namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 段次卸料枚举
    /// </summary>
    public enum SectionDischargeEnum
    {
        /// <summary>
        /// 等待卸料
        /// </summary>
        WaitingDischarge,

        /// <summary>
        /// 卸料中
        /// </summary>
        Discharging,

        /// <summary>
        /// 已卸完
        /// </summary>
        Complete,
    }
}
