/*
 * Business layer for users, roles, role permissions and fingerprints. Each method forwards its
 * arguments to one D_Login instance and returns the data-access result unchanged, adding no checks
 * of its own. The D_Login is created once in the constructor from the connection settings, so
 * every call on one B_Login uses the same settings.
 */
using MenuRole.DAL;
using MenuRole.Model;
using System.Collections.Generic;
using System.Data;

namespace MenuRole.BLL
{
    /// <summary>
    /// 用户、角色、权限、指纹
    /// </summary>
    public class B_Login
    {
        private readonly D_Login d_Login;

        /// <summary>
        /// Reads the keys connstring and DBIP; a missing key makes the Dictionary indexer throw
        /// KeyNotFoundException, so construction fails before any query runs.
        /// </summary>
        public B_Login(Dictionary<string, string> dicConfig)
        {
            d_Login = new D_Login(dicConfig["connstring"], dicConfig["DBIP"]);
        }

        public DataTable GetAllUser() { return d_Login.GetAllUser(); }
        public bool CheckUserNameIfExists(string pUserName) { return d_Login.CheckUserNameIfExists(pUserName); }
        public bool AddUser(UserModel pUm) { return d_Login.AddUser(pUm); }
        public bool UpdateUser(UserModel pUm) { return d_Login.UpdateUser(pUm); }
        public bool DeleteUser(string pUserName) { return d_Login.DeleteUser(pUserName); }
        public bool ResetPassword(string pUserName, string pNewPassword) { return d_Login.ResetPassword(pUserName, pNewPassword); }
        public bool CheckGroupNoIfExists(string pGroupNo) { return d_Login.CheckGroupNoIfExists(pGroupNo); }
        public bool AddGroup(UserGroupModel pUgm) { return d_Login.AddGroup(pUgm); }
        public bool UpdateGroup(UserGroupModel pUgm) { return d_Login.UpdateGroup(pUgm); }
        public DataTable GetUserGroup() { return d_Login.GetUserGroup(); }
        public DataTable GetUserGroupNotSa() { return d_Login.GetUserGroupNotSa(); }
        public DataTable GetUserGroupByUserName(string pUserName) { return d_Login.GetUserGroupByUserName(pUserName); }
        /// <summary>
        /// Add and delete each act on a single user-to-group pair; frm_UserAUser deletes the old
        /// pair and adds the new one when a user's role changes.
        /// </summary>
        public bool AddUserGroupMapping(string pUserName, string pGroupNo) { return d_Login.AddUserGroupMapping(pUserName, pGroupNo); }
        public bool DeleteGroupMapping(string pUserName, string pGroupNo) { return d_Login.DeleteGroupMapping(pUserName, pGroupNo); }
        public void UpdateUserGroupAuthDisplay(List<UserGroupAuthorityModel> pAuthList) { d_Login.UpdateUserGroupAuthDisplay(pAuthList); }
        public void UpdateUserGroupAuthEnable(List<UserGroupAuthorityModel> pAuthList) { d_Login.UpdateUserGroupAuthEnable(pAuthList); }
        public void UpdateUserGroupRoleDisplay(List<UserGroupAuthorityModel> pAuthList, string menuNo) { d_Login.UpdateUserGroupRoleDisplay(pAuthList, menuNo); }
        public void UpdateUserGroupRoleEnable(List<UserGroupAuthorityModel> pAuthList, string menuNo) { d_Login.UpdateUserGroupRoleEnable(pAuthList, menuNo); }
        public bool Reset() { return d_Login.Reset(); }
        public DataTable GetUserFingers(string UserNo) { return d_Login.GetUserFingers(UserNo); }
        /// <summary>
        /// FingerFPID is passed by reference straight through, so any value the data layer assigns
        /// to it reaches the caller.
        /// </summary>
        public bool AddUserFinger(UserFingerModel UserFinger, ref int FingerFPID) { return d_Login.AddUserFinger(UserFinger, ref FingerFPID); }
        public string GetUserByFingerFPID(int FingerFPID) { return d_Login.GetUserByFingerFPID(FingerFPID); }
    }
}
