namespace ComponentParts
{
    /// <summary>
    /// 非界面插件服务的 MEF 契约：宿主调用 Action 并转换结果
    /// </summary>
    public abstract class IActionCompose
    {
        public abstract object Action(params object[] args);
    }
}
