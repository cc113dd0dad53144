/*
 * Discharge of one section across all feed-port scales: the order and batch it belongs to, its
 * overall status, the pending remote call and one ScaleDischargeModel per scale.
 */
using ControllerLib.Business.Enum;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 一个段次的排料（各加料口秤同时排料）
    /// </summary>
    public class SectionDischargeModel
    {
        public string WorkOrderNo { get; set; }
        public string FormulaNo { get; set; }
        public int Batch { get; set; }
        public int CurrentBatch { get; set; }
        public int Section { get; set; }
        public SectionDischargeEnum SectionDischargeStatus { get; set; }
        /// <summary>
        /// 密炼机远端叫料未处理
        /// </summary>
        public bool RemoteCall { get; set; }
        public List<ScaleDischargeModel> ScaleDischarges { get; set; }
    }
}
