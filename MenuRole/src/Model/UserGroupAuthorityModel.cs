/*
 * Lists of these go to the four B_Login update methods; the role-level ones also take a separate
 * menuNo argument.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 角色对一个菜单或功能项的权限变更（MenuNo 写入 AuthNo 列）
    /// </summary>
    public class UserGroupAuthorityModel
    {
        public string UserGroupNo { get; set; }
        public string MenuNo { get; set; }
        public string ParentAuthNo { get; set; }
        public string AuthType { get; set; }
        public string IsDisplay { get; set; }
        public string IsEnable { get; set; }
        public string RoleNo { get; set; }
    }
}
