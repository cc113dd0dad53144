/*
 * Builds T-SQL text for logins, users, user groups, menu and button permissions, fingerprints and
 * card or face logins, and runs it through one DB helper created in the constructor. Text values
 * from callers pass through EscapeSql before being placed inside quoted literals, while IsValid,
 * AuthType and integer ids go in without quotes. Reads return a SqlDataReader, a DataTable, a
 * scalar or a bool. Writes report success either from affected-row counts or from
 * ExecuteSqlTran_1, which receives an ArrayList of statement batches. Menu rows (AuthNo null) and
 * button rows share t_SYS_UserGroupPermission, and several methods rebuild a group's rows by
 * deleting them before inserting new ones.
 */
using MenuRole.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Collections;
using System.Data;
using MenuRole.DBHelper;

namespace MenuRole.DAL
{
    public class D_Login
    {
        /// <summary>
        /// The query methods share this helper and send all their SQL through it, so one D_Login
        /// instance works against one database.
        /// </summary>
        DB _db = null;
        /// <summary>
        /// Both arguments go unchanged to the DB constructor; the class keeps no other state.
        /// </summary>
        public D_Login(string connStr, string dbIp)
        {
            _db = new DB(connStr, dbIp);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Doubles every single quote so the value can sit inside a '...' literal: a'b becomes
            // a''b. A null input returns null, and string.Format writes nothing for a null
            // argument, so the literal becomes ''. Nothing other than single quotes is changed.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        #region 登录信息
        /// <summary>
        /// The caller owns the returned SqlDataReader and has to read and close it. The stored
        /// Password is returned in the row, so the comparison with what was typed happens in the
        /// caller.
        /// </summary>
        public SqlDataReader GetLoginInfo(string sUser)
        {
            // Because of the left join, a user gets one row per group mapping, or a single row
            // with null UserGroupNo when it has no mapping. IsValid=1 means a disabled account
            // returns no rows at all.
            return _db.ExecuteReader(string.Format(@"
                      select UserNo,t1.UserName,Password,UserNickName,t2.UserGroupNo from t_SYS_User t1
                      left join t_SYS_UserGroupMapping t2 
                      on t1.UserName=t2.UserName
                       where t1.UserName='{0}' and t1.IsValid=1", EscapeSql(sUser)));
        }
        #endregion

        public DataTable GetUser()
        {
            StringBuilder sb = new StringBuilder();
            // The inner join keeps only users that have at least one mapping to a group other than
            // 'sa', and distinct collapses repeats. A user mapped to both 'sa' and another group
            // is listed once; a user with no mapping is not listed.
            sb.AppendLine(@"
                                select distinct t1.UserName from t_sys_user t1
                                inner join t_SYS_UserGroupMapping t2 
                                on t1.UserName=t2.UserName
                                where  t1.IsValid = '1' and t2.UserGroupNo != 'sa'
                            ");
            return _db.ExecuteDataTable(sb.ToString());
        }

        #region 更改密码
        /// <summary>
        /// The old password is part of the where clause. A wrong old password or an unknown user
        /// name therefore updates zero rows, and the method returns false. The match is on the
        /// stored text, so the caller must send the password in the same form it was saved.
        /// </summary>
        public bool ChangePassword(string pUserName, string pNewPassword, string pOldPassword)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"
                                update [t_SYS_User] set
                                    Password='{0}'
                                where UserName='{1}' and Password='{2}'
                            ", EscapeSql(pNewPassword), EscapeSql(pUserName), EscapeSql(pOldPassword));
            // More than zero counts as success, so if several rows share the name and old
            // password, all of them change and the result is still true.
            if (_db.ExecuteNonQuery(sb.ToString()) > 0)
            {
                return true;
            }
            else
                return false;
        }
        #endregion

        #region 获取角色模块权限
        /// <summary>
        /// 获取具体某个用户的权限
        /// 如果传入userName的为空则取默认用户组的权限
        /// </summary>
        public DataTable GetAuthMenu(string userName)
        {
            StringBuilder sb = new StringBuilder();

            #region 最新权限查找
            // A null or empty name selects the groups flagged both IsDefault=1 and IsValid=1. Any
            // other name selects the groups mapped to that user. Both menu rows (AuthNo null) and
            // button rows come back, sorted by MenuNo. There is no distinct, so a menu granted by
            // two groups appears twice.
            if (string.IsNullOrEmpty(userName))
            {
                sb.AppendLine(@"select [MenuNo], AuthNo, ParentAuthNo from [t_SYS_UserGroupPermission]  ");
                sb.AppendLine(@"where UserGroupNo in  ");
                sb.AppendLine(@"( ");
                sb.AppendLine(@"select UserGroupNo from t_SYS_UserGroup where IsDefault=1 and IsValid=1 ");
                sb.AppendLine(@") ");
                sb.AppendLine(@"order by MenuNo ");
            }
            else
            {
                sb.AppendLine(@"select [MenuNo], AuthNo, ParentAuthNo from [t_SYS_UserGroupPermission] ");
                sb.AppendLine(@"where UserGroupNo in ");
                sb.AppendLine(@"( ");
                // The left join is followed by B.IsValid=1 in the where clause. That drops
                // mappings whose group row is missing or invalid, so in effect it works like an
                // inner join.
                sb.AppendLine(@"select A.UserGroupNo from t_SYS_UserGroupMapping A ");
                sb.AppendLine(@"left join t_SYS_UserGroup B ");
                sb.AppendLine(@"on A.UserGroupNo = B.UserGroupNo ");
                // AppendFormat adds no line break. The trailing space keeps the following ") "
                // separate from the quoted name.
                sb.AppendFormat(@"where A.UserName='{0}' and B.IsValid=1 ", EscapeSql(userName));
                sb.AppendLine(@") ");
                sb.AppendLine(@"order by MenuNo ");
            }

            #endregion
            return _db.ExecuteDataTable(sb.ToString());
        }
        #endregion

        #region 用户
        /// <summary>
        /// 获取系统所有用户
        /// </summary>
        public DataTable GetAllUser()
        {
            StringBuilder sb = new StringBuilder();
            // Disabled users are included. The left join yields one row per equipment-login row,
            // so a user with two such rows appears twice, and a user without one still appears
            // with null CardNo and FaceNo. One fixed account name is always excluded.
            // t1.UserGroupNo is the column on the user row, not the mapping table.
            sb.AppendLine(@"select UserNo,t1.UserName,UserNickName,t1.Password,t1.UserGroupNo,t1.Notes,t1.CreateTime,t1.UpdateTime,t1.IsValid,t2.CardNo,FaceNo 
                            from t_SYS_User t1 left join t_SYS_EquipmentLogin t2 on  t1.UserName=t2.UserName
                            where t1.UserName != 'LanteBex' 
                            order by t1.UserName ");
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 获取有效用户
        /// </summary>
        public DataTable GetUserNotSa()
        {
            StringBuilder sb = new StringBuilder();
            // Same columns and same fixed-name exclusion as GetAllUser, but only users whose
            // IsValid is '1'. No filter on group is applied.
            sb.AppendLine(@"select UserNo,t1.UserName,UserNickName,t1.Password,t1.UserGroupNo,t1.Notes,t1.CreateTime,t1.UpdateTime,t1.IsValid,t2.CardNo,FaceNo
                            from [t_SYS_User] t1 left join [t_SYS_EquipmentLogin] t2 on t1.UserName=t2.UserName  
                            where t1.IsValid = '1' and t1.UserName != 'LanteBex' order by [UserName]");
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 检查用户名是否存在
        /// </summary>
        /// <param name="pUserName">要检查的用户名</param>
        public bool CheckUserNameIfExists(string pUserName)
        {
            StringBuilder sb = new StringBuilder();
            // Disabled accounts match too, so a name held by a disabled user still counts as
            // taken. How case is compared depends on the column's collation.
            sb.AppendFormat("select id from [t_SYS_User] where [UserName]='{0}' ", EscapeSql(pUserName));
            DataTable dt = _db.ExecuteDataTable(sb.ToString());
            // A null table and an empty table both give false.
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        public bool AddUser(UserModel pUm)
        {
            StringBuilder sb = new StringBuilder();
            // The user row and its equipment-login row are inserted by one batch, and CardNo is
            // written to both tables. IsValid is placed without quotes, so its string form has to
            // be a value SQL Server accepts as a number, such as 1 or 0. UserNo comes from the
            // caller and is not generated here.
            sb.AppendFormat(@"
                                 insert into [t_SYS_User] (
                                    [UserNo]
                                      ,[UserName]
                                      ,[UserNickName]
                                      ,[Notes]
                                      ,[CreateTime]
                                      ,[UpdateTime]
                                      ,[IsValid]
                                    ,UserGroupNo
                                    ,Password
                                    ,CardNo
                                  ) values ( 
                                  '{0}','{1}','{2}','{3}',getdate(),getdate(),{4},'{5}','{6}','{7}'
                                  )
                                ", EscapeSql(pUm.UserNo), EscapeSql(pUm.UserName), EscapeSql(pUm.UserNickName), EscapeSql(pUm.Notes), pUm.IsValid, EscapeSql(pUm.UserGroupNo), EscapeSql(pUm.Password), EscapeSql(pUm.CardNo));

            // The equipment-login row is linked to the user only by UserName. FaceNo is stored
            // only in this table.
            sb.AppendFormat(@"
                                 insert into [t_SYS_EquipmentLogin] (
                                    [CardNo]
                                      ,[UserName]
                                      ,[Notes]
                                      ,[CreateTime]
                                      ,[UpdateTime]
                                      ,[IsValid]
                                      ,[FaceNo]
                                  ) values ( 
                                  '{0}','{1}','{2}',getdate(),getdate(),{3},'{4}'
                                  )
                                ", EscapeSql(pUm.CardNo), EscapeSql(pUm.UserName), EscapeSql(pUm.Notes), pUm.IsValid, EscapeSql(pUm.FaceNo));
            // The batch holds two inserts, and success requires more than one affected row. One
            // row from each insert gives 2 and true; a total of 1 gives false.
            if (_db.ExecuteNonQuery(sb.ToString()) > 1)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 修改用户
        /// </summary>
        public bool UpdateUser(UserModel pUm)
        {
            StringBuilder sb = new StringBuilder();
            // A null, empty or whitespace password leaves the Password column untouched; otherwise
            // the given text overwrites it. UserName is both set and matched, so it acts as the
            // key and cannot be renamed here. UserNo is never written. The lines starting with --
            // are SQL comments, so the active filter is the UserName one.
            if (string.IsNullOrWhiteSpace(pUm.Password))
            {
                sb.AppendFormat(@"
                                 update [t_SYS_User] set
                                    [UserName]='{0}'
                                      ,[UserNickName]='{1}'
                                      ,[UserGroupNo]='{2}'
                                      ,[Notes]='{3}'
                                      ,[UpdateTime]=GETDATE()
                                      ,[IsValid]={4}
                                    ,[CardNo]='{5}'
                                  --where UserNo='{6}'
                                    where UserName='{6}'
                                ", EscapeSql(pUm.UserName), EscapeSql(pUm.UserNickName), EscapeSql(pUm.UserGroupNo), EscapeSql(pUm.Notes), pUm.IsValid, EscapeSql(pUm.CardNo), EscapeSql(pUm.UserName));

                // The equipment-login row gets the same Notes, IsValid and CardNo, plus FaceNo,
                // matched by user name. Placeholder {4} is FaceNo and {3} is the user name.
                sb.AppendFormat(@"
                                 update [t_SYS_EquipmentLogin] set
                                      [Notes]='{0}'
                                      ,[UpdateTime]=GETDATE()
                                      ,[IsValid]={1}
                                    ,CardNo='{2}'
                                    ,FaceNo='{4}'
                                --where UserNo='{3}'
                                where UserName='{3}'
                                ", EscapeSql(pUm.Notes), pUm.IsValid, EscapeSql(pUm.CardNo), EscapeSql(pUm.UserName), EscapeSql(pUm.FaceNo));
            }
            else
            {
                // Same as the blank-password branch, except that Password is also overwritten with
                // the given text.
                sb.AppendFormat(@"
                                 update [t_SYS_User] set
                                    [UserName]='{0}'
                                      ,[Password]='{1}'
                                      ,[UserNickName]='{2}'
                                      ,[UserGroupNo]='{3}'
                                      ,[Notes]='{4}'
                                      ,[UpdateTime]=GETDATE()
                                      ,[IsValid]={5}
                                    ,CardNo='{6}'
                                  --where UserNo='{7}'
                                where UserName='{7}'
                                ", EscapeSql(pUm.UserName), EscapeSql(pUm.Password), EscapeSql(pUm.UserNickName), EscapeSql(pUm.UserGroupNo), EscapeSql(pUm.Notes), pUm.IsValid, EscapeSql(pUm.CardNo), EscapeSql(pUm.UserName));

                // Identical to the equipment-login update in the other branch, since the password
                // lives only in t_SYS_User.
                sb.AppendFormat(@"
                                 update [t_SYS_EquipmentLogin] set
                                      [Notes]='{0}'
                                      ,[UpdateTime]=GETDATE()
                                      ,[IsValid]={1}
                                    ,CardNo='{2}'
                                    ,FaceNo='{4}'
                                --where UserNo='{3}'
                                where UserName='{3}'
                                ", EscapeSql(pUm.Notes), pUm.IsValid, EscapeSql(pUm.CardNo), EscapeSql(pUm.UserName), EscapeSql(pUm.FaceNo));
            }

            // More than one affected row means both tables must change. A user with no
            // t_SYS_EquipmentLogin row changes only one row, so the method returns false even
            // though t_SYS_User was updated.
            if (_db.ExecuteNonQuery(sb.ToString()) > 1)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 删除用户
        /// </summary>
        public bool DeleteUser(string pUserName)
        {
            ArrayList arr = new ArrayList();
            StringBuilder sb = new StringBuilder();
            // The user row, its group mappings and its equipment-login rows are deleted, in that
            // order, by one batch. That batch is the only entry in the list, and the result is
            // whatever ExecuteSqlTran_1 returns.
            sb.AppendFormat(@"
                                 delete from [t_SYS_User] where [UserName]= '{0}'                                
                                 -- 删除用户、角色对应关系
                                 delete from t_SYS_UserGroupMapping where [UserName]= '{0}'
                                 --删除卡号表相关信息
                                 delete from t_SYS_EquipmentLogin where [UserName]= '{0}'
                                ", EscapeSql(pUserName));
            arr.Add(sb.ToString());
            return _db.ExecuteSqlTran_1(arr);
        }

        /// <summary>
        /// 重置用户密码
        /// </summary>
        public bool ResetPassword(string pUserName, string pNewPassword)
        {
            StringBuilder sb = new StringBuilder();
            // Unlike ChangePassword, no old password is checked: every row with that user name is
            // overwritten. The result is false only when no row matches.
            sb.AppendFormat(@"
                                 update [t_SYS_User] set
                                     Password='{0}'
                                 where UserName='{1}'
                                 ", EscapeSql(pNewPassword), EscapeSql(pUserName));
            if (_db.ExecuteNonQuery(sb.ToString()) > 0)
            {
                return true;
            }
            else
                return false;
        }
        #endregion

        #region 用户组
        /// <summary>
        /// 获取所有用户组
        /// </summary>
        public DataTable GetAllUserGroup()
        {
            StringBuilder sb = new StringBuilder();
            // Only groups with IsDefault = 0 are returned, so default groups and 'sa' are left
            // out. A row whose IsDefault is null is also left out, because comparing null is never
            // true. Invalid groups are included.
            sb.AppendLine(@"select * from [t_SYS_UserGroup]  where UserGroupNo != 'sa' and IsDefault = 0 order by [UserGroupNo]");
            return _db.ExecuteDataTable(sb.ToString());
        }
        public DataTable GetUserGroupNotSa()
        {
            StringBuilder sb = new StringBuilder();
            // Same filter as GetAllUserGroup, plus IsValid = '1'.
            sb.AppendLine(@"select * from [t_SYS_UserGroup]  where IsValid = '1' and UserGroupNo != 'sa' and IsDefault = 0 order by [UserGroupNo]");
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 检查组别编号是否存在
        /// </summary>
        public bool CheckGroupNoIfExists(string pGroupNo)
        {
            StringBuilder sb = new StringBuilder();
            // Invalid groups count as existing too, so their numbers cannot be reused.
            sb.AppendFormat("select id from [t_SYS_UserGroup] where [UserGroupNo]='{0}' ", EscapeSql(pGroupNo));
            DataTable dt = _db.ExecuteDataTable(sb.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 添加用户组
        /// </summary>
        public bool AddGroup(UserGroupModel pUgm)
        {
            ArrayList arr = new ArrayList();
            StringBuilder sb = new StringBuilder();
            // The first batch creates the group row. IsDefault is not written, so it takes
            // whatever the table gives it.
            sb.AppendFormat(@"
                                 insert into [t_SYS_UserGroup] (
                                    [UserGroupNo]
                                      ,[UserGroupName]
                                      ,[UserGroupNameText]
                                      ,[Notes]
                                      ,[CreateTime]
                                      ,[UpdateTime]
                                      ,[IsValid]
                                  ) values ( 
                                  '{0}','{1}','{2}','{3}',getdate(),getdate(),{4}
                                  )
                                ", EscapeSql(pUgm.GroupNo), EscapeSql(pUgm.GroupName), EscapeSql(pUgm.GroupNameText), EscapeSql(pUgm.Notes), pUgm.IsValid);
            arr.Add(sb.ToString());

            // The builder is cleared so that the second list entry holds only the permission copy,
            // not the group insert again.
            sb.Clear();
            // Every permission row of a default group is copied under the new group number. The
            // other columns, including CreateTime, are copied from the source rows. top(1) has no
            // order by, so when several groups are flagged IsDefault=1, the server picks which one
            // is copied. If there is no default group, the subquery yields null, nothing matches,
            // and the group is created with no permissions.
            sb.AppendFormat(@"
                                 insert into [t_SYS_UserGroupPermission] (
                                    [UserGroupNo]                                  
                                   ,[MenuNo]
                                   ,[AuthNo]
                                   ,[ParentAuthNo]
                                   ,[CreateTime]
                                   ,[AuthType] 
                                   ,[IsDisplay]
                                   ,[IsEnable]
                                   ,[RoleNo]
                                    ) select 
                                    '{0}'                                                                 
                                   ,[MenuNo]
                                   ,[AuthNo]
                                   ,[ParentAuthNo]
                                   ,[CreateTime]
                                   ,[AuthType] 
                                   ,[IsDisplay]
                                   ,[IsEnable]
                                   ,[RoleNo]
                              from t_SYS_UserGroupPermission where UserGroupNo = (
                                 select top(1) UserGroupNo from t_SYS_UserGroup where IsDefault=1
                             )
                             ", EscapeSql(pUgm.GroupNo));

            arr.Add(sb.ToString());

            // Two entries go in, in order: the group row first, then the permission copy.
            return _db.ExecuteSqlTran_1(arr);
        }

        /// <summary>
        /// 更新用户组
        /// </summary>
        public bool UpdateGroup(UserGroupModel pUgm)
        {
            StringBuilder sb = new StringBuilder();
            // GroupNo is only matched, never set, so a group cannot be renumbered here. IsDefault
            // is left unchanged. The result is true when at least one row matched.
            sb.AppendFormat(@"
                             update [t_SYS_UserGroup] set
                                [UserGroupName]='{0}'
                                  ,[UserGroupNameText]='{1}'
                                  ,[Notes]='{2}'
                                  ,[UpdateTime]=getdate()
                                  ,[IsValid]={3}
                              where UserGroupNo='{4}'
                            ", EscapeSql(pUgm.GroupName), EscapeSql(pUgm.GroupNameText), EscapeSql(pUgm.Notes), pUgm.IsValid, EscapeSql(pUgm.GroupNo));
            if (_db.ExecuteNonQuery(sb.ToString()) > 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 删除角色
        /// </summary>
        public bool DeleteGroup(string pGroupNo)
        {
            ArrayList arr = new ArrayList();
            StringBuilder sb = new StringBuilder();
            // The group row goes in the first list entry. Its users, permissions and mappings are
            // removed by the second.
            sb.AppendFormat(@"
                             delete from [t_SYS_UserGroup] where [UserGroupNo]= '{0}'
                            ", EscapeSql(pGroupNo));
            arr.Add(sb.ToString());

            sb.Clear();
            // Permission rows are removed when either UserGroupNo or AuthNo equals the group
            // number. Equipment logins are deleted before the users, because their subquery reads
            // t_SYS_User to find the user names. Users are chosen by the UserGroupNo column on the
            // user row, so a user linked only through t_SYS_UserGroupMapping keeps its account and
            // loses just the mapping. The line beginning with -- is an SQL comment and does not
            // run.
            sb.AppendFormat(@"
                          --权限
                    	  --delete from t_SYS_UserAuthority where AuthNo = '{0}'
                    
                    	  -- 用户组权限
                    	  delete from t_SYS_UserGroupPermission where UserGroupNo='{0}' or AuthNo='{0}'

                          -- 删除对应用户的设备登录信息
                          delete from t_SYS_EquipmentLogin where UserName in
                          (select UserName from t_SYS_User where UserGroupNo='{0}')
                    
                    	  -- 删除用户
                    	  delete from t_SYS_User where UserGroupNo='{0}'
                    
                          -- 删除用户、角色对应关系
                          delete from t_SYS_UserGroupMapping where UserGroupNo='{0}'
                    ", EscapeSql(pGroupNo));
            arr.Add(sb.ToString());
            return _db.ExecuteSqlTran_1(arr);
        }
        #endregion

        #region 用户与组关系
        /// <summary>
        /// 根据用户名，查询用户组
        /// </summary>
        public DataTable GetUserGroupByUserName(string pUserName)
        {
            StringBuilder sb = new StringBuilder();
            // The join starts from the mapping table, so a mapping to a missing group still gives
            // a row, with null group columns. Invalid groups are returned as well.
            sb.AppendFormat(@"
                                 select t2.UserGroupNo,t2.UserGroupName,t2.UserGroupNameText,t2.Notes,t2.CreateTime,t2.UpdateTime,t2.IsValid,t2.IsDefault
                                 from [t_SYS_UserGroupMapping] t1 
                                 left join t_SYS_UserGroup t2 on t1.[UserGroupNo] = t2.[UserGroupNo]
                                 where t1.[UserName] = '{0}'", EscapeSql(pUserName));
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 添加用户与角色映射
        /// </summary>
        public bool AddUserGroupMapping(string pUserName, string pGroupNo)
        {
            StringBuilder sb = new StringBuilder();
            // The pair is counted first. An existing mapping makes the method return false without
            // inserting, so a pair is never mapped twice through this method.
            sb.AppendLine(" select Count(UserGroupNo) from t_SYS_UserGroupMapping ");
            sb.AppendLine(@"where UserName='" + EscapeSql(pUserName) + "' and  UserGroupNo='" + EscapeSql(pGroupNo) + "'");
            if (Convert.ToInt32(_db.ExecuteScalar(sb.ToString())) > 0)
            {
                return false;
            }
            // The builder is reused, so it has to be cleared before the insert text goes in.
            sb.Clear();
            sb.AppendFormat(@"
                             insert into [t_SYS_UserGroupMapping] (
                                [UserName]
                                  ,[UserGroupNo]
                                  ,[CreateTime]
                                  ,[UpdateTime]
                              ) values ( 
                              '{0}','{1}',getdate(),getdate()
                              )
                            ", EscapeSql(pUserName), EscapeSql(pGroupNo));
            // Returns true when the insert reports at least one row.
            if (_db.ExecuteNonQuery(sb.ToString()) > 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 删除用户、组映射
        /// </summary>
        public bool DeleteGroupMapping(string pUserName, string pGroupNo)
        {
            StringBuilder sb = new StringBuilder();
            // Only the one user-to-group pair is removed. The result is false when that pair did
            // not exist.
            sb.AppendFormat(@"
                                 delete from [t_SYS_UserGroupMapping] where [UserName]= '{0}' and [UserGroupNo]='{1}'
                                ", EscapeSql(pUserName), EscapeSql(pGroupNo));
            if (_db.ExecuteNonQuery(sb.ToString()) > 0)
            {
                return true;
            }
            else
                return false;
        }
        #endregion

        #region 权限管理
        /// <summary>
        /// 获取可用的角色
        /// </summary>
        public DataTable GetUserGroup()
        {
            StringBuilder sb = new StringBuilder();
            // Unlike GetAllUserGroup, this returns every valid group, including 'sa' and default
            // groups.
            sb.AppendLine(@"select * from [t_SYS_UserGroup] where IsValid = '1' order by [UserGroupNo]");
            return _db.ExecuteDataTable(sb.ToString());
        }

        #region 2020-04-27 用户组权限管理（Start）
        /// <summary>
        /// 获取用户登录后的权限菜单
        /// </summary>
        public DataTable GetLoginRoleAuth(string UserName, DataTable dtMenu)
        {
            StringBuilder sb = new StringBuilder();

            // AppendFormat has no placeholders here and acts like Append. distinct keeps each
            // MenuNo once, even when two of the user's groups grant it. Button rows contribute
            // their MenuNo too.
            sb.AppendFormat(@"select distinct MenuNo  ,'1' IsEnable from t_SYS_UserGroupPermission ");
            sb.AppendLine(@"where UserGroupNo in ( ");
            sb.AppendLine(@"select A.UserGroupNo from t_SYS_UserGroupMapping A ");
            sb.AppendLine(@"left join t_SYS_UserGroup B ");
            sb.AppendLine(@"on A.UserGroupNo = B.UserGroupNo ");
            // Only groups that are mapped to the user and valid count, for the same reason as in
            // GetAuthMenu.
            sb.AppendFormat(@"where A.UserName='{0}' and B.IsValid=1 ", EscapeSql(UserName));
            sb.AppendLine(@")  ");

            var dt = _db.ExecuteDataTable(sb.ToString());
            // 以权限的MenuNO为准 菜单的权限
            var result = dt.AsEnumerable().Join(dtMenu.AsEnumerable(), a => a.Field<string>("MenuNo"), m => m.Field<string>("MenuNo"),
                (a, m) => new
                {
                    ParentMenuNo = m.Field<string>("ParentMenuNo"),
                    MenuText = m.Field<string>("MenuText"),
                    MenuNo = m.Field<string>("MenuNo"),
                    IsEnable = m.Field<string>("IsEnable"),
                }
                );
            // The output is an inner join on MenuNo: a menu is kept only when it appears both in
            // the permission result and in dtMenu. Example: permissions M1 and M2 with dtMenu rows
            // M1 and M3 give one output row, M1. All four values, IsEnable included, come from the
            // dtMenu row. dtMenu needs string columns MenuNo, ParentMenuNo, MenuText and IsEnable,
            // because Field<string> throws on other types.
            DataTable dtRetval = new DataTable();
            // Columns added by name alone are string columns. Their order, MenuNo, MenuText,
            // ParentMenuNo, IsEnable, has to match the positional values in Rows.Add below.
            dtRetval.Columns.Add("MenuNo");
            dtRetval.Columns.Add("MenuText");
            dtRetval.Columns.Add("ParentMenuNo");
            dtRetval.Columns.Add("IsEnable");
            result.ToList().ForEach(q =>
            {
                dtRetval.Rows.Add(q.MenuNo, q.MenuText, q.ParentMenuNo, q.IsEnable);
            });
            return dtRetval;
        }

        /// <summary>
        /// 获取角色权限菜单
        /// </summary>
        public DataTable GetRoleAuthMenuByRole(string RoleNo)
        {
            StringBuilder sb = new StringBuilder();
            // Only menu rows (AuthNo null) are read. group by collapses duplicate menu rows that
            // repeated inserts may leave.
            sb.AppendFormat(@"select [MenuNo] FROM [t_SYS_UserGroupPermission] where UserGroupNo='{0}' and AuthNo is null group by MenuNo", EscapeSql(RoleNo));
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 菜单权限
        /// </summary>
        public void UpdateGroupMenu(string pGroupNo, string pMenuNo, int type)
        {
            StringBuilder sb = new StringBuilder();
            // type 1 inserts a menu row with only group, menu and time set. There is no existence
            // check, so repeated calls add duplicates. type 2 deletes that menu's menu rows and
            // leaves its button rows in place. Any other type does nothing. The affected count is
            // discarded.
            if (type == 1)
            {
                sb.AppendFormat(@"
                                     insert into t_SYS_UserGroupPermission ([UserGroupNo]
                                            ,MenuNo
                                          ,[CreateTime]) values (
                                     '{0}','{1}' ,getdate() )
                                    ", EscapeSql(pGroupNo), EscapeSql(pMenuNo));
                _db.ExecuteNonQuery(sb.ToString());
            }
            else if (type == 2)
            {
                sb.AppendFormat(@"
                                     delete from t_SYS_UserGroupPermission where [UserGroupNo]='{0}' and 
                                          [MenuNo]= '{1}' and AuthNo is null
                                    ", EscapeSql(pGroupNo), EscapeSql(pMenuNo));
                _db.ExecuteNonQuery(sb.ToString());
            }
        }

        /// <summary>
        /// 获取角色按钮权限
        /// </summary>
        public DataTable GetRoleAuthByRole(string RoleNo, string MenuNo)
        {
            StringBuilder sb = new StringBuilder();
            // Only button rows (AuthNo present) for one group and one menu are returned.
            sb.AppendFormat(@"select [AuthNo],[ParentAuthNo]  FROM  [t_SYS_UserGroupPermission] where UserGroupNo='{0}' and MenuNo='{1}' and AuthNo is not null", EscapeSql(RoleNo), EscapeSql(MenuNo));
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 按钮权限
        /// </summary>
        public void UpdateGroupAuth(string pGroupNo, string pMenuNo, string pAuthNo, int type, string pParentAuthNo)
        {
            StringBuilder sb = new StringBuilder();
            // type 1 inserts one button row with its parent, without checking for an existing row.
            // type 2 deletes it. Any other type does nothing.
            if (type == 1)
            {
                sb.AppendFormat(@"
                                 insert into t_SYS_UserGroupPermission (
                                  [UserGroupNo]
                                    ,MenuNo
                                      ,[AuthNo]
                                        ,ParentAuthNo
                                      ,[CreateTime]) values (
                                   '{0}','{1}','{2}','{3}',getdate()
                                  )
                                ", EscapeSql(pGroupNo), EscapeSql(pMenuNo), EscapeSql(pAuthNo), EscapeSql(pParentAuthNo));

                _db.ExecuteNonQuery(sb.ToString());
            }
            else if (type == 2)
            {
                // The delete needs all four columns to match. A row whose ParentAuthNo is null
                // never matches, because equality with null is not true in SQL.
                sb.AppendFormat(@"
                                 delete from t_SYS_UserGroupPermission where
                                  [UserGroupNo]='{0}' and MenuNo='{1}' and [AuthNo]='{2}' and [ParentAuthNo]='{3}'
                                ", EscapeSql(pGroupNo), EscapeSql(pMenuNo), EscapeSql(pAuthNo), EscapeSql(pParentAuthNo));
                _db.ExecuteNonQuery(sb.ToString());
            }
        }



        /// <summary>
        /// 更新权限字段（权限菜单）
        /// </summary>
        public void UpdateUserGroupAuthDisplay(List<UserGroupAuthorityModel> pAuthList)
        {
            // A null or empty list runs nothing. Each item becomes one statement, and all
            // statements are concatenated and sent as a single ExecuteNonQuery batch.
            if (pAuthList != null && pAuthList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (UserGroupAuthorityModel authMode in pAuthList)
                {
                    // The item's MenuNo is written to the AuthNo column and the MenuNo column is
                    // left unset, so these rows are identified by AuthNo and ParentAuthNo.
                    // IsDisplay "1" inserts without checking for an existing row. Any other value,
                    // null included, deletes the matching rows.
                    if (authMode.IsDisplay == "1")
                    {
                        sb.AppendFormat(@"insert into t_SYS_UserGroupPermission(UserGroupNo,AuthNo,ParentAuthNo,AuthType,IsEnable,IsDisplay,CreateTime) 
                                              values('{0}','{1}','{2}','{3}','{4}','{5}',getdate())"
                           , EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo), EscapeSql(authMode.AuthType), EscapeSql(authMode.IsEnable), EscapeSql(authMode.IsDisplay));
                    }
                    else
                    {
                        sb.AppendFormat(@" delete from t_SYS_UserGroupPermission where UserGroupNo = '{0}' and AuthNo = '{1}' and ParentAuthNo = '{2}' ",
                            EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo));
                    }
                }

                if (sb != null && sb.Length > 0)
                {
                    _db.ExecuteNonQuery(sb.ToString());
                }
            }
        }
        /// <summary>
        /// 更新权限字段（权限菜单）
        /// </summary>
        public void UpdateUserGroupAuthEnable(List<UserGroupAuthorityModel> pAuthList)
        {
            if (pAuthList != null && pAuthList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (UserGroupAuthorityModel authMode in pAuthList)
                {
                    // Only IsEnable changes, matched by AuthNo (the item's MenuNo) and
                    // ParentAuthNo. Items with no row yet are not inserted here.
                    sb.AppendFormat(@"update t_SYS_UserGroupPermission set IsEnable = '{0}' where UserGroupNo = '{1}' and AuthNo = '{2}' and ParentAuthNo = '{3}'",
                        EscapeSql(authMode.IsEnable), EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo));
                }

                if (sb != null && sb.Length > 0)
                {
                    _db.ExecuteNonQuery(sb.ToString());
                }
            }
        }
        /// <summary>
        /// 更新权限字段（角色权限）
        /// </summary>
        public void UpdateUserGroupRoleDisplay(List<UserGroupAuthorityModel> pAuthList, string menuNo)
        {
            if (pAuthList != null && pAuthList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (UserGroupAuthorityModel authMode in pAuthList)
                {
                    if (authMode.IsDisplay == "1")
                    {
                        // An empty parent is replaced by menuNo on the caller's own object, so the
                        // caller sees the change. This happens only in the insert branch; the
                        // delete branch uses ParentAuthNo exactly as given.
                        if (string.IsNullOrEmpty(authMode.ParentAuthNo))
                        {
                            authMode.ParentAuthNo = menuNo;
                        }
                        // Same insert as UpdateUserGroupAuthDisplay, plus the RoleNo column.
                        sb.AppendFormat(@"insert into t_SYS_UserGroupPermission(UserGroupNo,AuthNo,ParentAuthNo,AuthType,IsEnable,IsDisplay,RoleNo,CreateTime) 
                                              values('{0}','{1}','{2}','{3}','{4}','{5}','{6}',getdate())"
                          , EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo), EscapeSql(authMode.AuthType), EscapeSql(authMode.IsEnable), EscapeSql(authMode.IsDisplay), EscapeSql(authMode.RoleNo));
                    }
                    else
                    {
                        sb.AppendFormat(@" delete from t_SYS_UserGroupPermission where UserGroupNo = '{0}' and AuthNo = '{1}' and ParentAuthNo = '{2}' ",
                            EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo));
                    }
                }
                if (sb != null && sb.Length > 0)
                {
                    _db.ExecuteNonQuery(sb.ToString());
                }
            }
        }
        /// <summary>
        /// 更新权限字段（角色权限）
        /// </summary>
        public void UpdateUserGroupRoleEnable(List<UserGroupAuthorityModel> pAuthList, string menuNo)
        {
            if (pAuthList != null && pAuthList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (UserGroupAuthorityModel authMode in pAuthList)
                {
                    // Every item gets this fill before its update. An item with an empty parent
                    // and menuNo "M5" is therefore matched with ParentAuthNo = 'M5'. The caller's
                    // objects are changed.
                    if (string.IsNullOrEmpty(authMode.ParentAuthNo))
                    {
                        authMode.ParentAuthNo = menuNo;
                    }
                    sb.AppendFormat(@"update t_SYS_UserGroupPermission set IsEnable = '{0}' where UserGroupNo = '{1}' and AuthNo = '{2}' and ParentAuthNo = '{3}'",
                        EscapeSql(authMode.IsEnable), EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo));
                }

                if (sb != null && sb.Length > 0)
                {
                    _db.ExecuteNonQuery(sb.ToString());
                }
            }
        }


        /// <summary>
        /// 更新用户组权限
        /// </summary>
        /// <param name="authorityModel">更新参数</param>
        /// <param name="pAuthList">存放更新时，关联更新子按钮集合</param>
        public void UpdateUserGroupAuth(UserGroupAuthorityModel authorityModel, List<UserGroupAuthorityModel> pAuthList)
        {
            // All permission rows of the group are loaded once. Every lookup below works on this
            // snapshot, so rows inserted later in the call are not in it.
            string sqlSel = string.Format(@"select id, UserGroupNo, AuthNo, ParentAuthNo,IsDisplay,IsEnable from t_SYS_UserGroupPermission where UserGroupNo = '{0}'", EscapeSql(authorityModel.UserGroupNo));
            DataTable dtAuth = _db.ExecuteDataTable(sqlSel);

            // Counts the rows whose AuthNo equals the item's MenuNo, or 0 when nothing was loaded.
            // Only whether the count is above zero is used.
            int haveFlag = dtAuth != null && dtAuth.Rows.Count > 0 ? dtAuth.AsEnumerable().Where(w => w.Field<string>("AuthNo") == authorityModel.MenuNo).Count() : 0;

            // Only the exact string "0" takes the hide branch. Any other value, null included,
            // takes the show branch.
            if (authorityModel.IsDisplay == "0")
            {
                // 隐藏
                if (haveFlag > 0)
                {
                    // The item and all its descendants are collected. With rows A (parent M), B
                    // (parent A), C (parent B) and D (parent M), hiding A gives [A, B, C], and D
                    // stays. If A itself has no row, nothing is deleted, not even its descendants.
                    List<string> listMenuNo = new List<string>();
                    listMenuNo.Add(authorityModel.MenuNo);
                    GetListAuthMenuNo(dtAuth, authorityModel.MenuNo, ref listMenuNo);
                    if (listMenuNo != null && listMenuNo.Count > 0)
                    {
                        StringBuilder sbDel = new StringBuilder();
                        foreach (string strMenu in listMenuNo)
                        {
                            // Deletes match on group and AuthNo only, so every row with that
                            // AuthNo in the group goes, whatever its parent. All deletes run as
                            // one batch.
                            sbDel.AppendFormat(" delete from t_SYS_UserGroupPermission where UserGroupNo = '{0}' and AuthNo = '{1}' ", EscapeSql(authorityModel.UserGroupNo), EscapeSql(strMenu));
                        }
                        _db.ExecuteNonQuery(sbDel.ToString());
                    }
                }
            }
            else
            {
                // 显示
                if (haveFlag > 0)
                {
                    // An existing item has IsEnable and IsDisplay updated on every row carrying
                    // its AuthNo. Its ParentAuthNo and AuthType are left as stored.
                    StringBuilder sbUpd = new StringBuilder();
                    sbUpd.AppendFormat("update t_SYS_UserGroupPermission set IsEnable = '{0}', IsDisplay='{1}' where UserGroupNo = '{2}' and AuthNo = '{3}'", EscapeSql(authorityModel.IsEnable), EscapeSql(authorityModel.IsDisplay), EscapeSql(authorityModel.UserGroupNo), EscapeSql(authorityModel.MenuNo));
                    _db.ExecuteNonQuery(sbUpd.ToString());
                }
                else
                {
                    // A missing item is inserted with the caller's parent, type and flags.
                    StringBuilder sbAdd = new StringBuilder();
                    sbAdd.AppendFormat(@"insert into t_SYS_UserGroupPermission(UserGroupNo,AuthNo,ParentAuthNo,AuthType,IsEnable,IsDisplay,CreateTime) 
                                              values('{0}','{1}','{2}','{3}','{4}','{5}',getdate())"
                           , EscapeSql(authorityModel.UserGroupNo), EscapeSql(authorityModel.MenuNo), EscapeSql(authorityModel.ParentAuthNo), EscapeSql(authorityModel.AuthType), EscapeSql(authorityModel.IsEnable), EscapeSql(authorityModel.IsDisplay));
                    _db.ExecuteNonQuery(sbAdd.ToString());
                }

                // Children are handled only when showing. Each child with an existing row whose
                // IsDisplay is "0" is updated to the given values. A child with a row showing any
                // other IsDisplay is left alone. A child with no row is inserted.
                if (pAuthList != null && pAuthList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (UserGroupAuthorityModel authMode in pAuthList)
                    {
                        // FirstOrDefault means that when several rows share the AuthNo, the first
                        // row's IsDisplay alone decides the case.
                        var authInfo = dtAuth.AsEnumerable().Where(w => w.Field<string>("AuthNo") == authMode.MenuNo).Select(s => new { IsDisplay = s.Field<string>("IsDisplay") }).FirstOrDefault();
                        if (authInfo != null)
                        {
                            if (authInfo.IsDisplay == "0")
                            {
                                sb.AppendFormat("update t_SYS_UserGroupPermission set IsEnable = '{0}', IsDisplay='{1}' where UserGroupNo = '{2}' and AuthNo = '{3}'", EscapeSql(authMode.IsEnable), EscapeSql(authMode.IsDisplay), EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo));
                            }
                        }
                        else
                        {
                            sb.AppendFormat(@"insert into t_SYS_UserGroupPermission(UserGroupNo,AuthNo,ParentAuthNo,AuthType,IsEnable,IsDisplay,CreateTime) 
                                              values('{0}','{1}','{2}','{3}','{4}','{5}',getdate())"
                           , EscapeSql(authMode.UserGroupNo), EscapeSql(authMode.MenuNo), EscapeSql(authMode.ParentAuthNo), EscapeSql(authMode.AuthType), EscapeSql(authMode.IsEnable), EscapeSql(authMode.IsDisplay));
                        }
                    }
                    if (sb != null && sb.Length > 0)
                    {
                        _db.ExecuteNonQuery(sb.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Works depth first. All direct children of menuNo, meaning rows whose ParentAuthNo equals
        /// it, are appended, and then the method recurses into each child. If A has children B and
        /// D, and B has child C, the list grows from [A] to [A, B, D, C]. Parent links must form no
        /// cycle, or the recursion never ends. An AuthNo under two parents is added twice, which
        /// only repeats a delete.
        /// </summary>
        private void GetListAuthMenuNo(DataTable dtAuth, string menuNo, ref List<string> menuNoList)
        {
            if (dtAuth != null && dtAuth.Rows.Count > 0 && !string.IsNullOrEmpty(menuNo))
            {
                var AuthMenuNoList = dtAuth.AsEnumerable().Where(w => w.Field<string>("ParentAuthNo") == menuNo).Select(s => s.Field<string>("AuthNo")).ToList();
                if (AuthMenuNoList != null && AuthMenuNoList.Count > 0)
                {
                    menuNoList.AddRange(AuthMenuNoList);
                    foreach (string authNo in AuthMenuNoList)
                    {
                        GetListAuthMenuNo(dtAuth, authNo, ref menuNoList);
                    }
                }
            }
        }

        /// <summary>
        /// 重置sa权限
        /// </summary>
        public bool ResetSaAuth(DataTable dtMenu, DataTable dtMenuAuth)
        {
            ArrayList arr = new ArrayList();
            StringBuilder sb = new StringBuilder();

            #region delete sa
            // All of the 'sa' group's rows are cleared first, so running the reset again does not
            // duplicate them.
            sb.Append(@"delete from [t_SYS_UserGroupPermission] where UserGroupNo='sa'");
            arr.Add(sb.ToString());
            #endregion

            #region 新增sa 有菜单的权限
            if (dtMenuAuth != null && dtMenuAuth.Rows.Count > 0)
            {
                sb.Clear();
                // Only rows whose AllRoleDefaultHave is zero or more go to 'sa'; negative values
                // are left out. The dtMenu parameter is not read.
                DataRow[] drMenuAuth = dtMenuAuth.Select("AllRoleDefaultHave >= 0");
                if (drMenuAuth != null)
                {
                    foreach (DataRow drMA in drMenuAuth)
                    {
                        // A blank AuthNo becomes a menu row with AuthNo null. Any other value
                        // becomes a button row that keeps its ParentAuthNo. Every row gets
                        // AuthType 0.
                        if (string.IsNullOrWhiteSpace(drMA["AuthNo"].ToString()))
                        {
                            sb.AppendFormat(string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],[AuthType] ) 
                         values ( 'sa','{0}',null,0 )", EscapeSql(drMA["MenuNo"].ToString())));
                        }
                        else
                        {
                            sb.AppendFormat(string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],ParentAuthNo,[AuthType] ) 
                         values ( 'sa','{0}','{1}','{2}',0 )", EscapeSql(drMA["MenuNo"].ToString()), EscapeSql(drMA["AuthNo"].ToString()), EscapeSql(drMA["ParentAuthNo"].ToString())));
                        }
                    }
                    // All 'sa' inserts share one list entry, which is added only when dtMenuAuth
                    // has rows.
                    arr.Add(sb.ToString());
                }
            }
            #endregion

            #region 修改密码、用户Sa权限
            sb.Clear();
            // One row is added per user in t_SYS_User under each of two fixed menu numbers, with
            // AuthNo set to the user name and AuthType 1. Users created later get no such rows
            // until this method runs again.
            sb.AppendLine(@"
                                insert into [t_SYS_UserGroupPermission] (
                                    [UserGroupNo]
                                  ,[MenuNo]
                                  ,[AuthNo]
                                  ,[AuthType] ) select 'sa','M038',UserName,1 from t_SYS_User "); //修改密码
            sb.AppendLine(@"
                                insert into [t_SYS_UserGroupPermission] (
                                        [UserGroupNo]
                                      ,[MenuNo]
                                      ,[AuthNo]
                                      ,[AuthType] ) select 'sa','M039',UserName,1 from t_SYS_User
                                ");// 重置密码
            arr.Add(sb.ToString());
            #endregion

            // The list holds up to three entries, in order: the delete, the menu inserts, then the
            // per-user rows.
            return _db.ExecuteSqlTran_1(arr);
        }

        /// <summary>
        /// 还原
        /// </summary>
        public bool Reset()
        {
            ArrayList arr = new ArrayList();
            StringBuilder sb = new StringBuilder();

            #region 清除相关表

            sb.Clear();
            // Five tables are emptied, each by its own list entry: users, equipment logins,
            // groups, mappings and permissions. TRUNCATE resets identity seeds, so new ids start
            // over. t_SYS_UserFinger is not among them.
            sb.AppendLine(@"Truncate  table  [t_SYS_User] ");
            arr.Add(sb.ToString());

            sb.Clear();
            sb.AppendLine(@"Truncate table [t_SYS_EquipmentLogin] ");
            arr.Add(sb.ToString());

            sb.Clear();
            sb.AppendLine(@"Truncate table [t_SYS_UserGroup] ");
            arr.Add(sb.ToString());


            sb.Clear();
            sb.AppendLine(@"Truncate table [t_SYS_UserGroupMapping] ");
            arr.Add(sb.ToString());

            sb.Clear();
            sb.AppendLine(@"Truncate table [t_SYS_UserGroupPermission] ");
            arr.Add(sb.ToString());
            #endregion

            return _db.ExecuteSqlTran_1(arr);
        }

        /// <summary>
        /// 设定默认权限全部角色都有
        /// </summary>
        public bool ResetAllRoleHaveMenuAuth(DataTable dtMenuAuth)
        {
            bool committed = false;

            StringBuilder sb = new StringBuilder();
            ArrayList arr = new ArrayList();

            // Targets valid groups other than 'sa'; valid default groups are included. When no
            // such group exists, the method returns false and nothing runs.
            sb.AppendLine(" select UserGroupNo from t_SYS_UserGroup where IsValid=1 and UserGroupNo != 'sa' ");
            DataTable dtGroup = _db.ExecuteDataTable(sb.ToString());
            if (dtGroup == null || dtGroup.Rows.Count < 1)
            {
                return committed;
            }
            sb.Clear();
            if (dtMenuAuth != null)
            {
                // Only rows with AllRoleDefaultHave = 1 are applied. If there are none, the method
                // returns false and nothing runs.
                DataRow[] drMenuAuth = dtMenuAuth.Select("AllRoleDefaultHave = 1");
                if (drMenuAuth != null && drMenuAuth.Length > 0)
                {
                    //  每个组
                    foreach (DataRow dr in dtGroup.Rows)
                    {
                        // sb is never cleared, so each list entry holds all the text built so far.
                        // For groups G1 and G2 the entries are: delete G1; then delete G1, G1
                        // inserts, delete G2; then the full text. Run in order, G1's rows are
                        // inserted, deleted and inserted again, so each group ends with exactly
                        // one copy.
                        sb.Append(string.Format(@"delete from [t_SYS_UserGroupPermission] where UserGroupNo='{0}'", EscapeSql(dr["UserGroupNo"].ToString())));
                        arr.Add(sb.ToString());

                        foreach (DataRow drMA in drMenuAuth)
                        {
                            // Rows with a blank AuthNo are skipped. A group's menu rows are
                            // removed by the delete and not recreated; only button rows come back.
                            if (!string.IsNullOrWhiteSpace(drMA["AuthNo"].ToString()))
                            {
                                sb.AppendLine(@" insert into [t_SYS_UserGroupPermission] (
                                    [UserGroupNo]
                                  ,[MenuNo]
                                  ,[AuthNo]
                                    ,[ParentAuthNo]
                                  ,[CreateTime]
                                  ,[AuthType]");
                                // AuthType is taken from the row and placed without quotes, so it
                                // must be numeric text.
                                sb.AppendLine(string.Format(@") values ( '{0}','{1}','{2}','{3}',getdate(),{4})", EscapeSql(dr["UserGroupNo"].ToString()), EscapeSql(drMA["MenuNo"].ToString()), EscapeSql(drMA["AuthNo"].ToString()), EscapeSql(drMA["ParentAuthNo"].ToString()), drMA["AuthType"].ToString()));
                            }
                        }
                    }
                    arr.Add(sb.ToString());
                    // The list has one entry per group plus the final full entry. The result is
                    // whatever ExecuteSqlTran_1 reports.
                    committed = _db.ExecuteSqlTran_1(arr);
                }
            }

            return committed;
        }
        /// <summary>
        /// 按照等级重置角色权限
        /// </summary>
        public bool ResetLevelRoleAuth(DataTable dtMenuAuth)
        {
            // A null or empty table returns false before anything is built or run.
            if (dtMenuAuth == null || dtMenuAuth.Rows.Count <= 0)
            {
                return false;
            }
            var strSql = "";
            ArrayList arr = new ArrayList();

            // The level-1 group is rebuilt from rows with AllRoleDefaultHave from 0 to 1. As with
            // 'sa', a blank AuthNo gives a menu row and any other value gives a button row with
            // AuthType 0.
            strSql = @"delete from [t_SYS_UserGroupPermission] where UserGroupNo='level-1'";
            arr.Add(strSql);

            strSql = "";
            DataRow[] drMenuAuth = dtMenuAuth.Select("AllRoleDefaultHave >= 0 and AllRoleDefaultHave <= 1 ");
            foreach (DataRow drMA in drMenuAuth)
            {
                if (string.IsNullOrWhiteSpace(drMA["AuthNo"].ToString()))
                {
                    strSql += string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],[AuthType] ) 
                         values ( 'level-1','{0}',null,0 )", EscapeSql(drMA["MenuNo"].ToString()));
                }
                else
                {
                    strSql += string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],ParentAuthNo,[AuthType] ) 
                         values ( 'level-1','{0}','{1}','{2}',0 )", EscapeSql(drMA["MenuNo"].ToString()), EscapeSql(drMA["AuthNo"].ToString()), EscapeSql(drMA["ParentAuthNo"].ToString()));
                }
            }
            // The insert text is added even when no row matched, in which case it is empty.
            arr.Add(strSql);


            #region level-2
            strSql = @"delete from [t_SYS_UserGroupPermission] where UserGroupNo='level-2'";
            arr.Add(strSql);

            strSql = "";
            // level-2 takes the range 0 to 2, so each level includes everything in the levels
            // below it. A row with value 2 lands in level-2 and level-3 only, a row with 0 lands
            // in all three, and a row with 4 in none.
            drMenuAuth = dtMenuAuth.Select("AllRoleDefaultHave >= 0 and AllRoleDefaultHave <= 2 ");
            foreach (DataRow drMA in drMenuAuth)
            {
                if (string.IsNullOrWhiteSpace(drMA["AuthNo"].ToString()))
                {
                    strSql += string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],[AuthType] ) 
                         values ( 'level-2','{0}',null,0 )", EscapeSql(drMA["MenuNo"].ToString()));
                }
                else
                {
                    strSql += string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],ParentAuthNo,[AuthType] ) 
                         values ( 'level-2','{0}','{1}','{2}',0 )", EscapeSql(drMA["MenuNo"].ToString()), EscapeSql(drMA["AuthNo"].ToString()), EscapeSql(drMA["ParentAuthNo"].ToString()));
                }
            }
            arr.Add(strSql);
            #endregion


            #region level-3
            strSql = @"delete from [t_SYS_UserGroupPermission] where UserGroupNo='level-3'";
            arr.Add(strSql);

            strSql = "";
            // level-3 takes the range 0 to 3, the widest of the three.
            drMenuAuth = dtMenuAuth.Select("AllRoleDefaultHave >= 0 and AllRoleDefaultHave <= 3 ");
            foreach (DataRow drMA in drMenuAuth)
            {
                if (string.IsNullOrWhiteSpace(drMA["AuthNo"].ToString()))
                {
                    strSql += string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],[AuthType] ) 
                         values ( 'level-3','{0}',null,0 )", EscapeSql(drMA["MenuNo"].ToString()));
                }
                else
                {
                    strSql += string.Format(@"
                         insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[MenuNo],[AuthNo],ParentAuthNo,[AuthType] ) 
                         values ( 'level-3','{0}','{1}','{2}',0 )", EscapeSql(drMA["MenuNo"].ToString()), EscapeSql(drMA["AuthNo"].ToString()), EscapeSql(drMA["ParentAuthNo"].ToString()));
                }
            }
            arr.Add(strSql);
            #endregion

            // Six entries run in order, a delete followed by its inserts for each level. These
            // groups are not created here; only their permission rows are written.
            return _db.ExecuteSqlTran_1(arr);
        }
        #endregion 用户组权限管理（End）
        #endregion

        #region 2020-05-09 实现指纹注册

        /// <summary>
        /// 删除某一指纹信息
        /// </summary>
        public bool DelUserFinger(int FingerFpid)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(" delete t_SYS_UserFinger");
            // Matches the id column, the row key, not FingerFPID. The integer goes into the SQL
            // directly. The result is false when no row had that id.
            sb.AppendLine($" where [id]= {FingerFpid}");
            return _db.ExecuteNonQuery(sb.ToString()) > 0;
        }

        /// <summary>
        /// 获取指纹信息 UserNo=“” 取全部
        /// </summary>
        public DataTable GetUserFingers(string UserNo)
        {
            StringBuilder sb = new StringBuilder();
            // A null, empty or whitespace UserNo leaves out the where clause and returns every
            // fingerprint. CreateTime is converted with style 120 into yyyy-mm-dd hh:mi:ss text.
            // Rows are sorted by id.
            sb.AppendLine($@"select [id]
                  ,[UserNo]
                  ,[FingerFPID]
                  ,[FingerTemplate]
                  ,[Notes]
                  ,Convert(varchar(20),[CreateTime],120)[CreateTime]
                  from [t_SYS_UserFinger] {(string.IsNullOrWhiteSpace(UserNo)?"":$"where [UserNo] = '{EscapeSql(UserNo)}'")} order by [id]");

            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 添加指纹指纹
        /// </summary>
        public bool AddUserFinger(UserFingerModel UserFinger, ref int FingerFPID)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(" select top 1 FingerFPID from t_SYS_UserFinger order by FingerFPID desc");

            // The ref value starts at 1, and the next FPID is the highest stored FingerFPID plus
            // one. With a highest of 41, the new one is 42. The lookup and the insert are separate
            // commands.
            FingerFPID = 1;
            var FPID = _db.ExecuteScalar(sb.ToString());
            if (FPID != null)
            {
                // The caller gets this number back through the ref parameter even if the insert
                // that follows fails.
                FingerFPID = Convert.ToInt32(FPID)+1;
            }
            sb.Clear();
            // FPID goes in without quotes. The template is stored as escaped text, like the notes.
            sb.Append($@"
                  insert into [t_SYS_UserFinger] (
                   [UserNo]
                  ,[FingerFPID]
                  ,[FingerTemplate]
                  ,[Notes]
                  ,[CreateTime]) values ('{EscapeSql(UserFinger.UserNo)}',{FingerFPID},'{EscapeSql(UserFinger.FingerTemplate)}','{EscapeSql(UserFinger.Notes)}',getdate())");

            return _db.ExecuteNonQuery(sb.ToString()) > 0;
        }

        /// <summary>
        /// 根据Finger FPID找到UserNo
        /// </summary>
        public string GetUserByFingerFPID(int FingerFPID)
        {
            StringBuilder sb = new StringBuilder();
            // Returns UserNo, not the user name, or "" when the scalar is null. If several rows
            // share the FPID, the scalar comes from just one of them.
            sb.AppendLine($"select UserNo from [t_SYS_UserFinger] where [FingerFPID] = {FingerFPID} ");
            var UserNo = _db.ExecuteScalar(sb.ToString());
            if (UserNo != null)
            {
                return UserNo.ToString();
            }
            return "";
        }

        #endregion

        #region 人脸与卡
        /// <summary>
        /// 检查人脸与用户名是否匹配
        /// </summary>
        /// <param name="pFaceNo">人脸信息</param>
        public bool CheckFaceIfMatch(string pUserName, string pFaceNo)
        {
            StringBuilder sb = new StringBuilder();
            // Succeeds only when the user name and the face value are on the same equipment-login
            // row.
            sb.AppendFormat("select id from [t_SYS_EquipmentLogin] where [UserName]='{0}' and FaceNo='{1}' ", EscapeSql(pUserName), EscapeSql(pFaceNo));
            DataTable dt = _db.ExecuteDataTable(sb.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 检查卡号是否匹配
        /// </summary>
        /// <param name="pCardNo">卡号</param>
        public bool CheckCardIfMatch(string pCardNo)
        {
            StringBuilder sb = new StringBuilder();
            // Any user's card matches. The method does not say whose card it is; GetUserByCardNo
            // does.
            sb.AppendFormat("select id from [t_SYS_EquipmentLogin] where  CardNo='{0}' ", EscapeSql(pCardNo));
            DataTable dt = _db.ExecuteDataTable(sb.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 根据卡号获取用户名
        /// </summary>
        /// <param name="pCardNo">卡号</param>
        public string GetUserByCardNo(string pCardNo)
        {
            StringBuilder sb = new StringBuilder();
            // Returns the user name from the equipment-login row, or "" when none is found. If the
            // card number is on several rows, only one name comes back.
            sb.AppendFormat("select UserName from [t_SYS_EquipmentLogin] where  CardNo='{0}' ", EscapeSql(pCardNo));
            var result = _db.ExecuteScalar(sb.ToString());
            if (result != null)
            {
                return result.ToString();
            }
            return "";
        }
        /// <summary>
        /// 检查人脸是否存在
        /// </summary>
        /// <param name="pFaceNo">人脸信息</param>
        public bool CheckFaceIfExists(string pFaceNo)
        {
            StringBuilder sb = new StringBuilder();
            // Checks the face value across all users, regardless of which user holds it.
            sb.AppendFormat("select id from [t_SYS_EquipmentLogin] where  FaceNo='{0}' ", EscapeSql(pFaceNo));
            DataTable dt = _db.ExecuteDataTable(sb.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
