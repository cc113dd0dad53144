/*
 * Display state of one material on the rubber scale: its dosing values plus the barcode-scan state
 * and metering state that RubberScale.WeighDone advances.
 */
using ControllerLib.Business.Enum;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 胶料秤物料状态
    /// </summary>
    public class RubberFormulaDetailModel
    {
        public int Section { get; set; }
        public string MaterialNo { get; set; }
        public string MaterialName { get; set; }
        public string MaterialType { get; set; }
        public double SetValue { get; set; }
        public double Drop { get; set; }
        public double OverproofDown { get; set; }
        public double OverproofUp { get; set; }
        public RubberBarcodeScanEnum RubberBarcodeScanEnum { get; set; }
        public MeteringEnum MeteringEnum { get; set; }
    }
}
