/*
 * Holds the machine's current status as independent settable flags: start or reset in progress,
 * PLC fault, run, pause, ready, auto and manual, local and remote mode, the A and B call,
 * metering, discharge and ready lights, and the remote database alarm. This class does not keep
 * any pair such as Auto and Manual exclusive; whatever writes the flags must keep them consistent.
 */
namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 机台状态（由 PLC 实时信号更新）
    /// </summary>
    public class SystemState
    {
        /// <summary>
        /// PC 端启动或复位进行中
        /// </summary>
        public bool Loading { get; set; }
        public bool PLCError { get; set; }
        public bool Running { get; set; }
        public bool Pause { get; set; }
        public bool Ready { get; set; }
        public bool Auto { get; set; }
        public bool Manual { get; set; }
        /// <summary>
        /// 就地模式
        /// </summary>
        public bool Loacl { get; set; }
        /// <summary>
        /// 远程模式
        /// </summary>
        public bool Remote { get; set; }
        public bool ACallLight { get; set; }
        public bool BCallLight { get; set; }
        public bool AMeteringlLight { get; set; }
        public bool BMeteringlLight { get; set; }
        public bool ADischargeLight { get; set; }
        public bool BDischargeLight { get; set; }
        public bool AReadyLight { get; set; }
        public bool BReadyLight { get; set; }
        /// <summary>
        /// 远程数据库连接报警（true 表示连接不上）
        /// </summary>
        public bool RemoteDatabaseConnection { get; set; }
    }
}
