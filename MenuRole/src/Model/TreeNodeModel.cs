/*
 * Subclasses the WinForms TreeNode so menu fields are carried on the node itself; all flags are
 * strings, and Type is the only numeric field.
 */
using System.Windows.Forms;

namespace MenuRole.Model
{
    /// <summary>
    /// 记住菜单项数据的树节点
    /// </summary>
    public class TreeNodeModel : TreeNode
    {
        public string MenuNo { get; set; }
        public string MenuText { get; set; }
        public string MenuPath { get; set; }
        public string IsValid { get; set; }
        public string IsDisplay { get; set; }
        public string IsEnable { get; set; }
        public string RoleNo { get; set; }
        public int Type { get; set; }
    }
}
