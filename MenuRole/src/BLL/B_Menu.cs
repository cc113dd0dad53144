/*
 * Business layer for the menu permission table, forwarding each call to one D_Menu built from the
 * connstring and DBIP settings.
 */
using MenuRole.DAL;
using MenuRole.Model;
using System.Collections.Generic;
using System.Data;

namespace MenuRole.BLL
{
    /// <summary>
    /// 菜单权限表
    /// </summary>
    public class B_Menu
    {
        private readonly D_Menu d_Menu;

        public B_Menu(Dictionary<string, string> dicConfig)
        {
            d_Menu = new D_Menu(dicConfig["connstring"], dicConfig["DBIP"]);
        }

        /// <summary>
        /// 权限表还不存在时需要建表
        /// </summary>
        public bool IsCreateUserAuthTable() { return d_Menu.GetTableCnt("t_SYS_UserGroupPermission") < 1; }
        /// <summary>
        /// Creating the table and filling it are separate calls; IsCreateUserAuthTable above is
        /// true for any GetTableCnt result below 1.
        /// </summary>
        public void CreateUserGroupAuthorityTable() { d_Menu.CreateUserGroupAuthorityTable(); }
        public void CreateUserGroupAuthorityInfo(List<MenuAuthModel> Menu, List<MenuAuthModel> MenuAuth) { d_Menu.CreateUserGroupAuthorityInfo(Menu, MenuAuth); }
        /// <summary>
        /// GetAuthMenu is keyed by role number and GetAuthorityMenu by user name; both return the
        /// data layer's table as is.
        /// </summary>
        public DataTable GetAuthMenu(string userGroupNo) { return d_Menu.GetAuthMenu(userGroupNo); }
        public DataTable GetAuthorityMenu(string UserName) { return d_Menu.GetAuthorityMenu(UserName); }
    }
}
