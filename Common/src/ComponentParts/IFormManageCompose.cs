using System.Windows.Forms;

namespace ComponentParts
{
    /// <summary>
    /// 插件窗体的基类与 MEF 契约：宿主按元数据 "name"（菜单号）取出并显示
    /// </summary>
    public class IFormManageCompose : Form
    {
    }
}
