namespace ComponentParts
{
    /// <summary>
    /// 插件回调宿主的事件（宿主以 "BackEvent" 导出）
    /// </summary>
    public class IComposeEvent
    {
        public delegate void ActionParamsEventArgs(params object[] args);
    }
}
