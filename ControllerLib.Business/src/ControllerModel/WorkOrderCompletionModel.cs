/*
 * Carries the order number and batch for one completion row.
 */
namespace ControllerModel
{
    /// <summary>
    /// 工单批次完成记录
    /// </summary>
    public class WorkOrderCompletionModel
    {
        public string WorkOrderNo { get; set; }
        public int Batch { get; set; }
    }
}
