namespace FilesOperation
{
    /// <summary>
    /// 插件使用的日志名称，即 Common.Log
    /// </summary>
    public class Log : Common.Log { }
}
