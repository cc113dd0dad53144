namespace ControllerModel
{
    /// <summary>
    /// 物料条码投入记录
    /// </summary>
    public class MaterialBarcodeModel
    {
        public string Barcode { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string op1 { get; set; }
        public string BucketNo { get; set; }
    }
}
