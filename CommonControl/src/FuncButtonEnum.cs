namespace CommonControl
{
    /// <summary>
    /// 功能按键枚举
    /// </summary>
    public enum FuncButtonEnum
    {
        /// <summary>
        /// 重置
        /// </summary>
        Reset,
        /// <summary>
        /// 中置
        /// </summary>
        ZhongZhi,
        /// <summary>
        /// 插单
        /// </summary>
        ChaDan,
        /// <summary>
        /// 自动手动
        /// </summary>
        AM
    }

    /// <summary>
    /// Run states produced by BoolMultiConvertEnum; Error also stands for bad or too few inputs
    /// there.
    /// </summary>
    public enum SRunEnum
    {
        /// <summary>
        /// 自动
        /// </summary>
        Auto,
        /// <summary>
        /// 手动
        /// </summary>
        Manual,
        /// <summary>
        /// 准备
        /// </summary>
        Ready,
        /// <summary>
        /// 运行
        /// </summary>
        Running,
        /// <summary>
        /// 暂停
        /// </summary>
        Pause,
        /// <summary>
        /// 报警
        /// </summary>
        Error
    }

    /// <summary>
    /// Passed as the parameter of BoolConvertImage, which casts the parameter directly to this
    /// type.
    /// </summary>
    public enum ImageTypeEnum
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 桶类型
        /// </summary>
        BarrelType,
        /// <summary>
        /// 料筒锁
        /// </summary>
        TankLock,
        /// <summary>
        /// 物料单清合并超差
        /// </summary>
        WoBatchScaleAlarm,
        /// <summary>
        /// 控制操作级别
        /// </summary>
        ControlLevelShow,
        /// <summary>
        ///自动手动
        /// </summary>
        AM,
        /// <summary>
        ///投料方式
        /// </summary>
        FeedMode,
        /// <summary>
        ///平台高低
        /// </summary>
        Platform,
        /// <summary>
        ///箭头高低
        /// </summary>
        Arrow,
        /// <summary>
        ///标题
        /// </summary>
        Title
    }
}
