/*
 * One section as downloaded to a scale, holding the order identifiers, counters, production state
 * and two lists of material rows; ScaleEx keeps reusable instances of it and resets them through
 * Dispose.
 */
using ControllerLib.Business.Enum;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 一台秤的一个段次（下载到秤的配方）
    /// </summary>
    public class SectionFormulaModel
    {
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public string FormulaName { get; set; }
        public int Batch { get; set; }
        public int CurrentBatch { get; set; }
        public int Section { get; set; }
        /// <summary>
        /// 间隔（秒）
        /// </summary>
        public int Interval { get; set; }
        public SectionProductionEnum SectionProductionEnum { get; set; }
        /// <summary>
        /// Initialised so ScaleEx.FormulaWrite can read Count without a null check; Dispose clears
        /// these lists in place, so every holder of the same list sees it emptied.
        /// </summary>
        public List<FormulaDetailModel> FormulaDetailModels { get; set; } = new List<FormulaDetailModel>();
        public List<FormulaDetailModel> SmallFormulaDetailModels { get; set; } = new List<FormulaDetailModel>();

        /// <summary>
        /// 复位为空段次，对象继续使用
        /// </summary>
        public void Dispose()
        {
            WorkOrderNo = "";
            FormulaNo = "";
            FormulaName = "";
            Batch = 0;
            CurrentBatch = 0;
            Section = 0;
            Interval = 0;
            SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
            FormulaDetailModels?.Clear();
            SmallFormulaDetailModels?.Clear();
        }
    }
}
