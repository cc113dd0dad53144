/*
 * The section currently being weighed on the rubber scale, with its order identifiers, batch and
 * section counters and the material list; it is reset through Dispose and reused.
 */
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 胶料秤正在称量的段次
    /// </summary>
    public class RubberSectionFormulaModel
    {
        public SectionProductionEnum SectionProductionEnum { get; set; }
        public string FormulaName { get; set; }
        public string FormulaNo { get; set; }
        public string WorkOrderNo { get; set; }
        public int CurrentBatch { get; set; }
        public int Batch { get; set; }
        public int Section { get; set; }
        public int MaxSection { get; set; }
        public AsyncObservableCollection<RubberFormulaDetailModel> FormulaDetailModels { get; set; }

        /// <summary>
        /// 复位为空闲，对象继续使用
        /// </summary>
        public void Dispose()
        {
            SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
            FormulaName = "";
            FormulaNo = "";
            WorkOrderNo = "";
            CurrentBatch = 0;
            Batch = 0;
            Section = 0;
            MaxSection = 0;
            // Cleared in place, so every holder of the same collection sees it emptied; a null
            // collection is left null.
            FormulaDetailModels?.Clear();
        }
    }
}
