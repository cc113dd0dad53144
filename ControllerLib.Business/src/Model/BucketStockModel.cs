/*
 * Display row for one bin's stock; MaterialStock is held as text, not as a number.
 */
namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 料仓库存（界面）
    /// </summary>
    public class BucketStockModel
    {
        public string AreaNo { get; set; }
        public string BucketNo { get; set; }
        public string MaterialNo { get; set; }
        public string MaterialName { get; set; }
        public string MaterialStock { get; set; }
    }
}
