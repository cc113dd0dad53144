/*
 * A work order as used by the task list, the queue display and the order currently in production:
 * identifiers, batch counters, production state, and its per-scale formula and per-section
 * discharge lists. Instances are reset through Dispose and reused.
 */
using ControllerLib.Business.Enum;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 工单（任务列表、工单队列显示、当前工单）
    /// </summary>
    public class WorkOrderModel
    {
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public string FormulaName { get; set; }
        public string BU_Code { get; set; }
        public string LineNo { get; set; }
        /// <summary>
        /// 计划批次
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 目标批次（中止时改小）
        /// </summary>
        public int TargetBatch { get; set; }
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 已写完成记录的批次
        /// </summary>
        public int FinishBatch { get; set; }
        /// <summary>
        /// 已叫料
        /// </summary>
        public bool Call { get; set; }
        public WorkOrderProductionEnum WorkOrderProductionEnum { get; set; }
        public List<ScaleFormulaModel> ScaleFormulaModels { get; set; }
        public List<SectionDischargeModel> SectionDischarges { get; set; }
        public AsyncObservableCollection<FormulaDetailModel> FormulaDetailModels { get; set; }
        #region 工单队列
        /// <summary>
        /// Dispose leaves these queue fields untouched, as it does BU_Code and LineNo.
        /// </summary>
        public string SerialNo { get; set; }
        public int OrderState { get; set; }
        public decimal OrderWeight { get; set; }
        public decimal FinishWeight { get; set; }
        #endregion

        /// <summary>
        /// 复位，对象继续使用；列表只断开引用，不清空（生产中的工单仍在使用）
        /// </summary>
        public void Dispose()
        {
            WorkOrderNo = "";
            FormulaNo = "";
            FormulaName = "";
            Batch = 0;
            TargetBatch = 0;
            CurrentBatch = 0;
            FinishBatch = 0;
            Call = false;
            WorkOrderProductionEnum = WorkOrderProductionEnum.Default;
            ScaleFormulaModels = null;
            SectionDischarges = null;
            // Guarantees a non-null collection after Dispose; Clear then raises a reset on the
            // collection's captured context.
            if (FormulaDetailModels == null)
                FormulaDetailModels = new AsyncObservableCollection<FormulaDetailModel>();
            FormulaDetailModels.Clear();
        }
    }
}
