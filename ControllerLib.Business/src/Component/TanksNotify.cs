/*
 * Exposes one fixed TankNotify object per feed bucket, eight for channel 1 and eight for channel
 * 2. The property names encode channel and bucket so they can be matched to the signals' client
 * handles. The properties are get-only, so the objects stay the same for the life of this instance
 * and only their fields change. For example, TankNotify_N305 is channel 2, bucket 5.
 * FoolProofingOpen reads MachineAttribute again on every access rather than caching the value.
 */
namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 投料料桶实时状态：属性名 TankNotify_N{标记}{桶号:00} 与 PLC 桶信号的 ClientHandle 相同
    /// 标记 1 为通道 1 的桶，标记 3 为通道 2 的桶
    /// </summary>
    public class TanksNotify
    {
        /// <summary>
        /// 防呆开启：显示提示框并记录报警
        /// </summary>
        public bool FoolProofingOpen => MachineAttribute.FoolProofing;

        public TankNotify TankNotify_N101 { get; } = new TankNotify(1, 1);
        public TankNotify TankNotify_N102 { get; } = new TankNotify(1, 2);
        public TankNotify TankNotify_N103 { get; } = new TankNotify(1, 3);
        public TankNotify TankNotify_N104 { get; } = new TankNotify(1, 4);
        public TankNotify TankNotify_N105 { get; } = new TankNotify(1, 5);
        public TankNotify TankNotify_N106 { get; } = new TankNotify(1, 6);
        public TankNotify TankNotify_N107 { get; } = new TankNotify(1, 7);
        public TankNotify TankNotify_N108 { get; } = new TankNotify(1, 8);
        public TankNotify TankNotify_N301 { get; } = new TankNotify(2, 1);
        public TankNotify TankNotify_N302 { get; } = new TankNotify(2, 2);
        public TankNotify TankNotify_N303 { get; } = new TankNotify(2, 3);
        public TankNotify TankNotify_N304 { get; } = new TankNotify(2, 4);
        public TankNotify TankNotify_N305 { get; } = new TankNotify(2, 5);
        public TankNotify TankNotify_N306 { get; } = new TankNotify(2, 6);
        public TankNotify TankNotify_N307 { get; } = new TankNotify(2, 7);
        public TankNotify TankNotify_N308 { get; } = new TankNotify(2, 8);
    }
}
