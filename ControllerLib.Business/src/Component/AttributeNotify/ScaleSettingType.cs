/*
 * Plain data holder pairing one scale number with four independent boolean settings; it has no
 * logic, so the flags stay unrelated and nothing checks the number.
 */
using ControllerLib.Business.Enum;
using System.ComponentModel;

namespace ControllerLib.Business.Component.AttributeNotify
{
    /// <summary>
    /// 配料秤设置字段描述的是配料秤溶筒添加【中间桶，配料通道相同，空秤方式】的组合数据
    /// </summary>
    public class ScaleSettingType
    {
        /// <summary>
        /// Any int is accepted here, including zero or negative values.
        /// </summary>
        public int ScaleNo { get; set; }   // 秤编号
        public bool PL { get; set; }       // 配料通道
        public bool BlankingWay { get; set; }  // 空秤方式
        public bool MiddleBucket { get; set; }   // 中间桶
        public bool SamePipeline { get; set; }   // 同管道
    }
}
