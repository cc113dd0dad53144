namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 胶料条码扫描枚举
    /// </summary>
    public enum RubberBarcodeScanEnum
    {
        /// <summary>
        /// 未扫描
        /// </summary>
        NotScanning,

        /// <summary>
        /// 扫描完成
        /// 代表已经扫描
        /// </summary>
        ScanComplete,

        /// <summary>
        /// 等待扫描
        /// 代表工单请求传值成功，但是胶料条码未扫描
        /// </summary>
        WaitScanning,
    }
}
