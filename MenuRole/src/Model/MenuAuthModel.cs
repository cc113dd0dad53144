/*
 * Display and enable flags stay strings as read, and menuAuthModels holds child nodes, so one list
 * of these describes a whole tree passed to CreateUserGroupAuthorityInfo.
 */
using System.Collections.Generic;

namespace MenuRole.Model
{
    /// <summary>
    /// menu.xml / menuAuth.xml 的一个节点（初始化权限表用）
    /// </summary>
    public class MenuAuthModel
    {
        /// <summary>
        /// 角色（用户组）名称
        /// </summary>
        public string Name { get; set; } = "";
        public string Type { get; set; }
        public string RoleNo { get; set; }
        public string MenuNo { get; set; }
        public string IsDisplay { get; set; }
        public string IsEnable { get; set; }
        public List<MenuAuthModel> menuAuthModels { get; set; }
    }
}
