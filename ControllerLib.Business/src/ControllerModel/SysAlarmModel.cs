/*
 * Carries one alarm for SysAlarmLog; null strings are stored as NULL, while MachineID and Batch
 * are always written.
 */
namespace ControllerModel
{
    /// <summary>
    /// 报警记录
    /// </summary>
    public class SysAlarmModel
    {
        public string AlarmGroup { get; set; }
        public string AlarmCode { get; set; }
        public int MachineID { get; set; }
        public string WorkOrderNo { get; set; }
        public int Batch { get; set; }
        public string AlarmNote { get; set; }
        public string AlarmMsg { get; set; }
    }
}
