using System;

namespace ControllerLib.Business.Event
{
    /// <summary>
    /// 列表新增事件参数
    /// </summary>
    public class NListEventArgs<T> : EventArgs
    {
    }
}
