/*
 * One scale's share of a work order: its batch counters and the list of sections downloaded to it.
 */
using ControllerLib.Business.Enum;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 工单中一台秤的配方
    /// </summary>
    public class ScaleFormulaModel
    {
        public ScaleTypeEnum ScaleType { get; set; }
        public int Batch { get; set; }
        public int TargetBatch { get; set; }
        public int CurrentBatch { get; set; }
        public List<SectionFormulaModel> SectionFormulaModels { get; set; }
    }
}
