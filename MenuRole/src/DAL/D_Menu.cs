/*
 * Data access for users, user groups and menu permissions on SQL Server. It creates the permission
 * tables if they are missing, seeds built-in groups, accounts and mappings, and reads back which
 * menu items a user or group may use. Every statement is built as SQL text, with string values
 * passed through SqlText to double single quotes, and run through the one _db helper.
 * CreateUserGroupAuthorityTable has to run before the initialisers, because they insert into the
 * tables it creates. The initialisers turn MenuAuthModel trees into permission inserts through the
 * recursive sqlUserGroupAuth, and GetAuthorityMenu and GetAuthMenu read those rows back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using ComponentParts;
using MenuRole.Model;

namespace MenuRole.DAL
{
    /// <summary>
    /// Keeps one DB helper for its lifetime and no other state, so every public method stands on
    /// its own and shares only that helper.
    /// </summary>
    public class D_Menu
    {
        /// <summary>
        /// Created once in the constructor and used by every query and batch in this class.
        /// </summary>
        MenuRole.DBHelper.DB _db;
        /// <summary>
        /// Passes the connection string and the server address unchanged to the DB helper; nothing
        /// else is set up here.
        /// </summary>
        public D_Menu(string connStr, string dbIp)
        {
            _db = new DBHelper.DB(connStr, dbIp);
        }
        /// <summary>
        /// 获取默认用户组的编号
        /// </summary>
        /// <returns></returns>
        public string GetDefaultGroup()
        {
            // Returns the UserGroupNo of the first row flagged IsDefault=1. If several groups
            // carry the flag, which one comes back depends on the row order the server returns.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(@"
                 select UserGroupNo from t_SYS_UserGroup where IsDefault=1
                ");
                var dt = _db.ExecuteDataTable(sb.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The value is read by column name, so renaming UserGroupNo in the query would
                    // break this line.
                    return dt.Rows[0]["UserGroupNo"].ToString();
                }
                // An empty string means no default group, or a null result from the helper.
                // CreateUserGroupAuthorityInfoOld tests this with IsNullOrWhiteSpace to decide
                // whether to queue the 'default' group.
                return "";
            }
            catch
            {
                // The catch only rethrows, so any database error reaches the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// 获取开发者菜单，即某一个菜单，只属于开发者组，不属于其它组
        /// </summary>
        /// <returns></returns>
        public DataTable GetMenuSa()
        {
            // Picks menu-level rows (AuthNo null) granted to sa whose MenuNo appears in no other
            // group's menu-level rows. Example: M1 held by sa and level-1 and M2 held only by sa
            // gives just the (M2, sa) row.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"
            select MenuNo, UserGroupNo from t_SYS_UserGroupPermission where UserGroupNo='sa' and AuthNo is null and MenuNo not in (
            select MenuNo from t_SYS_UserGroupPermission where UserGroupNo != 'sa' and AuthNo is null group by MenuNo) 
            ");
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 创建权限相关表
        /// </summary>
        public void CreateUserGroupAuthorityTable()
        {
            // The whole script is one string inside a one-element list, because ExecuteSqlTran_1
            // takes a list of statements.
            ArrayList result = new ArrayList();
            StringBuilder sb = new StringBuilder();
            // Each block first looks the table up in sysobjects and creates it only if it is
            // absent. An existing table is left as it is even if its columns differ, so repeated
            // runs create nothing new and add no columns to an older table. The extended property
            // on AuthType records its meaning: values under 100 are menus (1 a form component, 2 a
            // class component), and 100 or more are permissions.
            sb.AppendLine(@"
                if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_User')) < 1
                begin
	                CREATE TABLE [dbo].[t_SYS_User](
		                [id] [int] IDENTITY(1,1) NOT NULL,
		                [UserNo] [nvarchar](50) NULL,
		                [UserName] [nvarchar](50) NULL,
		                [Password] [nvarchar](100) NULL,
		                [UserNickName] [nvarchar](50) NULL,
		                [UserGroupNo] [nvarchar](50) NULL,
		                [Notes] [nvarchar](200) NULL,
		                [CreateTime] [datetime] NULL,
		                [UpdateTime] [datetime] NULL,
		                [IsValid] [bit] NULL,
                        [CardNo] [nvarchar](50) NULL,
	                 CONSTRAINT [PK_t_SYS_User_1] PRIMARY KEY CLUSTERED 
	                (
		                [id] ASC
	                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	                ) ON [PRIMARY]
	                ALTER TABLE [dbo].[t_SYS_User] ADD  CONSTRAINT [DF_t_SYS_User_IsValid]  DEFAULT ((1)) FOR [IsValid]
                end

                if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_UserGroup')) < 1
                begin
	                CREATE TABLE [dbo].[t_SYS_UserGroup](
	                    [id] [int] IDENTITY(1,1) NOT NULL,
	                    [UserGroupNo] [nvarchar](50) NULL,
	                    [UserGroupName] [nvarchar](50) NULL,
	                    [UserGroupNameText] [nvarchar](50) NULL,
	                    [Notes] [nvarchar](200) NULL,
	                    [CreateTime] [datetime] NULL,
	                    [UpdateTime] [datetime] NULL,
	                    [IsValid] [bit] NULL,
	                    [IsDefault] [bit] NULL,
                     CONSTRAINT [PK_t_SYS_UserGroup_1] PRIMARY KEY CLUSTERED 
                    (
	                    [id] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ALTER TABLE [dbo].[t_SYS_UserGroup] ADD  CONSTRAINT [DF_t_SYS_UserGroup_IsValid]  DEFAULT ((1)) FOR [IsValid]
                    ALTER TABLE [dbo].[t_SYS_UserGroup] ADD  CONSTRAINT [DF_t_SYS_UserGroup_IsDefault]  DEFAULT ((0)) FOR [IsDefault]
                end

                if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_UserGroupPermission')) < 1
                begin
	                CREATE TABLE [dbo].[t_SYS_UserGroupPermission](
	                    [id] [int] IDENTITY(1,1) NOT NULL,
	                    [UserGroupNo] [nvarchar](50) NULL,
	                    [MenuNo] [nvarchar](50) NULL,
	                    [AuthNo] [nvarchar](50) NULL,
                        [ParentAuthNo] [nvarchar](50) NULL,
	                    [Notes] [nvarchar](200) NULL,
	                    [CreateTime] [datetime] NULL,
	                    [AuthType] [tinyint] NULL,
                        [IsDisplay] [nvarchar](50) NULL,
                        [IsEnable] [nvarchar](50) NULL,
                        [RoleNo] [nvarchar](50) NULL
                     CONSTRAINT [PK_t_SYS_UserGroupPermission_1] PRIMARY KEY CLUSTERED 
                    (
	                    [id] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ALTER TABLE [dbo].[t_SYS_UserGroupPermission] ADD  CONSTRAINT [DF_t_SYS_UserGroupPermission_AuthType]  DEFAULT ((0)) FOR [AuthType]
                    EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'小于100表示菜单(1表示菜单是窗体组件 2表示菜单是类组件)。 大于等于100表示权限。' , @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N't_SYS_UserGroupPermission', @level2type=N'COLUMN',@level2name=N'AuthType'
                end

                if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_UserGroupMapping')) < 1
                begin
                    CREATE TABLE [dbo].[t_SYS_UserGroupMapping](
	                    [id] [int] IDENTITY(1,1) NOT NULL,
	                    [UserName] [nvarchar](50) NULL,
	                    [UserGroupNo] [nvarchar](50) NULL,
	                    [CreateTime] [datetime] NULL,
	                    [UpdateTime] [datetime] NULL,
                     CONSTRAINT [PK_t_SYS_UserGroupMapping_1] PRIMARY KEY CLUSTERED 
                    (
	                    [id] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                end
                if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_UserFinger')) < 1
                begin
                CREATE TABLE [dbo].[t_SYS_UserFinger](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [UserNo] [varchar](50) NOT NULL,
	                [FingerFPID] [int] NULL,
	                [FingerTemplate] [varchar](max) NULL,
	                [Notes] [nvarchar](200) NULL,
	                [CreateTime] [datetime] NULL,
                 CONSTRAINT [PK_t_SYS_UserFinger] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                end
                if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_EquipmentLogin')) < 1
                begin
                CREATE TABLE [dbo].[t_SYS_EquipmentLogin](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [CardNo] [nvarchar](50) NOT NULL,
                    [FaceNo] [nvarchar](50) NOT NULL,
	                [UserName] [nvarchar](50) NULL,
	                [Notes] [nvarchar](200) NULL,
	                [CreateTime] [datetime] NULL,
	                [UpdateTime] [datetime] NULL,
					[IsValid] [int] NULL,
                 CONSTRAINT [PK_t_SYS_EquipmentLogin_1] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                end
                ");
            result.Add(sb.ToString());
            // All six conditional creates go to the server as one statement in one call.
            _db.ExecuteSqlTran_1(result);
        }

        /// <summary>
        /// 获取表中的条数
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int GetTableCnt(string tableName)
        {
            // Counts sysobjects rows whose id equals object_id('dbo.name'), so the result is 1
            // when an object of that name exists and 0 when it does not. It is not the number of
            // rows in the table. An unknown name makes object_id return null, which matches no
            // row, so the count is 0.
            StringBuilder sb = new StringBuilder();
            // The name is quote-escaped but still placed inside the object_id literal, with dbo.
            // prefixed.
            sb.AppendFormat("select count(*) from sysobjects where id = object_id('dbo.{0}')", SqlText(tableName));
            return Convert.ToInt32(_db.ExecuteScalar(sb.ToString()));
        }
        /// <summary>
        /// 初始化用户组权限相关表的信息,包括sa用户的信息
        /// </summary>
        /// <param name="Menu"></param>
        public void CreateUserGroupAuthorityInfoOld(List<MenuAuthModel> Menu, List<MenuAuthModel> MenuAuth)
        {
            // Both lists must be non-empty. Otherwise the method returns before writing anything,
            // not even the built-in groups and accounts.
            if (Menu == null || Menu.Count <= 0)
            {
                return;
            }
            if (MenuAuth == null || MenuAuth.Count <= 0)
            {
                return;
            }

            ArrayList result = new ArrayList();
            StringBuilder sb = new StringBuilder();

            // 判断用户组是否存在
            bool isSaExit = true, isLevel1Exit = true, isLevel2Exit = true, isLevel3Exit = true;

            // The four existence checks run before any insert, so the flags describe the database
            // as it was on entry. Permission rows are later generated only for groups missing at
            // that point, so a second run does not write their rows again.
            sb.AppendLine(@"
                 select id from t_SYS_UserGroup where UserGroupNo = 'sa'
                ");
            var dt = _db.ExecuteDataTable(sb.ToString());
            if ((dt == null) || (dt.Rows.Count < 1))
            {
                isSaExit = false;
            }
            // The builder is reused for each query, so it must be cleared between them or the next
            // SQL text would be appended to the old one.
            sb.Clear();

            sb.AppendLine(@"
                 select id from t_SYS_UserGroup where UserGroupNo = 'level-1'
                ");
            dt = _db.ExecuteDataTable(sb.ToString());
            if ((dt == null) || (dt.Rows.Count < 1))
            {
                isLevel1Exit = false;
            }
            sb.Clear();

            sb.AppendLine(@"
                 select id from t_SYS_UserGroup where UserGroupNo = 'level-2'
                ");
            dt = _db.ExecuteDataTable(sb.ToString());
            if ((dt == null) || (dt.Rows.Count < 1))
            {
                isLevel2Exit = false;
            }
            sb.Clear();

            sb.AppendLine(@"
                 select id from t_SYS_UserGroup where UserGroupNo = 'level-3'
                ");
            dt = _db.ExecuteDataTable(sb.ToString());
            if ((dt == null) || (dt.Rows.Count < 1))
            {
                isLevel3Exit = false;
            }
            sb.Clear();

            sb.Clear();
            // The batch creates the sa group, the developer account and their mapping, each only
            // when absent, so it can be queued whatever the flags say. The password column holds
            // the output of CryptionCommon.MD5 applied to a fixed string literal, not the literal
            // itself.
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'sa') < 1
                begin
                    -- 不存在用户组sa，新建sa用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'sa'
                        ,'sa'
                        ,'开发者权限'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='LanteBex') < 1
                begin
                    -- 不存在用户LanteBex，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]                       
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'LanteBex'
                        ,'LanteBex'
                        ,'{0}'
                        ,'LanteBex'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='LanteBex' and UserGroupNo='sa') < 1
                begin
                    -- 不存在用户lantebex和开发者权限组 sa的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                    ,[UserGroupNo]
                    ,[CreateTime]
                    ,[UpdateTime] ) values (
                        'LanteBex','sa',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEVELOPER_PASSWORD>"));
            // Each group's batch becomes its own entry in the list, and all entries run together
            // at the first ExecuteSqlTran_1 call.
            result.Add(sb.ToString());
            sb.Clear();
            // The same pattern for level-1: group, account named after the group, and mapping,
            // each inserted only if missing. It uses the same MD5-hashed password string as the
            // other level groups.
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'level-1') < 1
                begin
                    -- 不存在用户组level-1，新建level-1用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'level-1'
                        ,'level-1'
                        ,'level-1'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='level-1') < 1
                begin
                    -- 不存在用户level-1，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'level-1'
                        ,'level-1'
                        ,'{0}'
                        ,'level-1'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='level-1' and UserGroupNo='level-1') < 1
                begin
                    -- 不存在用户level-1和权限组level-1的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                  ,[UserGroupNo]
                  ,[CreateTime]
                  ,[UpdateTime] ) values (
                        'level-1','level-1',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEFAULT_USER_PASSWORD>"));
            result.Add(sb.ToString());
            sb.Clear();
            // level-2 batch, built exactly like the level-1 one with the name changed.
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'level-2') < 1
                begin
                    -- 不存在用户组level-2，新建level-2用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'level-2'
                        ,'level-2'
                        ,'level-2'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='level-2') < 1
                begin
                    -- 不存在用户level-2，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'level-2'
                        ,'level-2'
                        ,'{0}'
                        ,'level-2'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='level-2' and UserGroupNo='level-2') < 1
                begin
                    -- 不存在用户level-1和权限组level-1的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                  ,[UserGroupNo]
                  ,[CreateTime]
                  ,[UpdateTime] ) values (
                        'level-2','level-2',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEFAULT_USER_PASSWORD>"));
            result.Add(sb.ToString());
            sb.Clear();
            // level-3 batch, built exactly like the level-1 one with the name changed.
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'level-3') < 1
                begin
                    -- 不存在用户组level-3，新建level-3用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'level-3'
                        ,'level-3'
                        ,'level-3'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='level-3') < 1
                begin
                    -- 不存在用户level-3，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'level-3'
                        ,'level-3'
                        ,'{0}'
                        ,'level-3'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='level-3' and UserGroupNo='level-3') < 1
                begin
                    -- 不存在用户level-1和权限组level-1的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                    ,[UserGroupNo]
                    ,[CreateTime]
                    ,[UpdateTime] ) values (
                        'level-3','level-3',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEFAULT_USER_PASSWORD>"));
            result.Add(sb.ToString());

            // 判断是否存在默认用户组
            if (string.IsNullOrWhiteSpace(GetDefaultGroup()))
            {
                sb.Clear();
                sb.AppendLine(@"
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                      ,[UserGroupName]
                      ,[UserGroupNameText]
                      ,[Notes]
                      ,[CreateTime]
                      ,[UpdateTime]
                      ,[IsValid]
                      ,[IsDefault]) values 
                    (
                        'default'
                      ,'default'
                      ,'默认用户组'
                      ,'未登录的默认权限'
                      ,getdate()
                      ,getdate()
                      ,1
                      ,1
                    )
                    ");
                result.Add(sb.ToString());

                string sqlGenUserGroupAuth = "";
                // Keeps the MenuAuth entries whose Name equals 'default' ignoring case. An entry
                // with a null Name makes ToLower throw here.
                List<MenuAuthModel> AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "default").ToList();
                // sqlUserGroupAuth appends inserts to the string passed by ref, which is why it
                // starts empty for each group. Root rows get an empty ParentAuthNo.
                sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "default", string.Empty);
                result.Add(sqlGenUserGroupAuth);
            }

            //根据每一个权限表里的内容生成权限
            _db.ExecuteSqlTran_1(result);
            result.Clear();
            // sa is given the whole Menu tree, not a filtered MenuAuth entry, and only when the sa
            // group was missing on entry.
            if (!isSaExit)
            {
                string sqlGenUserGroupAuth = "";
                sqlUserGroupAuth(Menu, ref sqlGenUserGroupAuth, "sa", string.Empty);
                result.Add(sqlGenUserGroupAuth);
                _db.ExecuteSqlTran_1(result);
            }
            result.Clear();

            // The level groups' permission rows are collected in one list and sent together in the
            // final call, each only if that group was missing on entry.
            if (!isLevel1Exit)
            {
                string sqlGenUserGroupAuth = "";
                List<MenuAuthModel> AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "level-1").ToList();
                sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "level-1", string.Empty);
                result.Add(sqlGenUserGroupAuth);
            }

            if (!isLevel2Exit)
            {
                string sqlGenUserGroupAuth = "";
                List<MenuAuthModel> AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "level-2").ToList();
                sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "level-2", string.Empty);
                result.Add(sqlGenUserGroupAuth);
            }

            if (!isLevel3Exit)
            {
                string sqlGenUserGroupAuth = "";
                List<MenuAuthModel> AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "level-3").ToList();
                sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "level-3", string.Empty);
                result.Add(sqlGenUserGroupAuth);
            }

            //根据每一个权限表里的内容生成权限
            _db.ExecuteSqlTran_1(result);
        }


        /// <summary>
        /// 初始化用户组权限相关表的信息,包括sa用户的信息
        /// </summary>
        /// <param name="Menu"></param>
        public void CreateUserGroupAuthorityInfo(List<MenuAuthModel> Menu, List<MenuAuthModel> MenuAuth)
        {
            // Same guard as the old initialiser: with either list null or empty, nothing is
            // written.
            if (Menu == null || Menu.Count <= 0)
            {
                return;
            }
            if (MenuAuth == null || MenuAuth.Count <= 0)
            {
                return;
            }

            ArrayList result = new ArrayList();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            // This batch is the same sa group, account and mapping set-up as in the old
            // initialiser, but here it runs by itself immediately.
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'sa') < 1
                begin
                    -- 不存在用户组sa，新建sa用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'sa'
                        ,'sa'
                        ,'开发者权限'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='LanteBex') < 1
                begin
                    -- 不存在用户LanteBex，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]                       
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'LanteBex'
                        ,'LanteBex'
                        ,'{0}'
                        ,'LanteBex'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='LanteBex' and UserGroupNo='sa') < 1
                begin
                    -- 不存在用户lantebex和开发者权限组 sa的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                    ,[UserGroupNo]
                    ,[CreateTime]
                    ,[UpdateTime] ) values (
                        'LanteBex','sa',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEVELOPER_PASSWORD>"));
            result.Add(sb.ToString());
            // The sa set-up runs on its own before the default and level groups are touched.
            _db.ExecuteSqlTran_1(result);

            sb.Clear();
            result.Clear();
            // Like the old initialiser, a group already flagged as default, whatever its name,
            // stops this one from being created with IsDefault=1 as well.
            sb.AppendLine(@"
              if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'default' or IsDefault = 1) < 1
                begin
                    -- 不存在用户组default，新建default用户组
                     insert into t_SYS_UserGroup (
                       [UserGroupNo]
                      ,[UserGroupName]
                      ,[UserGroupNameText]
                      ,[Notes]
                      ,[CreateTime]
                      ,[UpdateTime]
                      ,[IsValid]
                      ,[IsDefault]) values 
                    (
                       'default'
                      ,'default'
                      ,'默认用户组'
                      ,'未登录的默认权限'
                      ,getdate()
                      ,getdate()
                      ,1
                      ,1
                    )
                end                   
                    ");
            // The default-group insert is a separate call, so it sees the sa group just written.
            result.Add(sb.ToString());
            _db.ExecuteSqlTran_1(result);

            sb.Clear();
            result.Clear();
            // The level-1, level-2 and level-3 batches are appended to one list and sent together
            // at the next ExecuteSqlTran_1.
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'level-1') < 1
                begin
                    -- 不存在用户组level-1，新建level-1用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'level-1'
                        ,'level-1'
                        ,'level-1'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='level-1') < 1
                begin
                    -- 不存在用户level-1，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'level-1'
                        ,'level-1'
                        ,'{0}'
                        ,'level-1'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='level-1' and UserGroupNo='level-1') < 1
                begin
                    -- 不存在用户level-1和权限组level-1的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                  ,[UserGroupNo]
                  ,[CreateTime]
                  ,[UpdateTime] ) values (
                        'level-1','level-1',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEFAULT_USER_PASSWORD>"));
            result.Add(sb.ToString());

            sb.Clear();
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'level-2') < 1
                begin
                    -- 不存在用户组level-2，新建level-2用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'level-2'
                        ,'level-2'
                        ,'level-2'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='level-2') < 1
                begin
                    -- 不存在用户level-2，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'level-2'
                        ,'level-2'
                        ,'{0}'
                        ,'level-2'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='level-2' and UserGroupNo='level-2') < 1
                begin
                    -- 不存在用户level-1和权限组level-1的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                  ,[UserGroupNo]
                  ,[CreateTime]
                  ,[UpdateTime] ) values (
                        'level-2','level-2',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEFAULT_USER_PASSWORD>"));
            result.Add(sb.ToString());

            sb.Clear();
            sb.AppendFormat(@"
                if (select count(*) from t_SYS_UserGroup where UserGroupNo = 'level-3') < 1
                begin
                    -- 不存在用户组level-3，新建level-3用户组
                    insert into t_SYS_UserGroup (
                        [UserGroupNo]
                        ,[UserGroupName]
                        ,[UserGroupNameText]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                        ,[IsDefault]) values 
                    (
                        'level-3'
                        ,'level-3'
                        ,'level-3'
                        ,''
                        ,getdate()
                        ,getdate()
                        ,1
                        ,0
                    )
                end

                if (select count(*) from t_SYS_User where UserName='level-3') < 1
                begin
                    -- 不存在用户level-3，新建
                    insert into t_SYS_User (
                        [UserNo]
                        ,[UserName]
                        ,[Password]
                        ,[UserNickName]
                        ,[Notes]
                        ,[CreateTime]
                        ,[UpdateTime]
                        ,[IsValid]
                    ) values (
                        'level-3'
                        ,'level-3'
                        ,'{0}'
                        ,'level-3'
                        ,'',getdate(),getdate(),1
                    )
                end

                if (select count(*) from [t_SYS_UserGroupMapping] where UserName='level-3' and UserGroupNo='level-3') < 1
                begin
                    -- 不存在用户level-1和权限组level-1的对应关系，新建
                    insert into t_SYS_UserGroupMapping (
                    [UserName]
                    ,[UserGroupNo]
                    ,[CreateTime]
                    ,[UpdateTime] ) values (
                        'level-3','level-3',getdate(),getdate()
                    )
                end
                ", CryptionCommon.MD5("<DEFAULT_USER_PASSWORD>"));
            result.Add(sb.ToString());
            // After this call every built-in group, account and mapping exists, whether it was
            // created now or earlier.
            _db.ExecuteSqlTran_1(result);

            //清空菜单权限表
            result.Clear();
            // Every permission row of every group is deleted and rebuilt from Menu and MenuAuth.
            // Unlike the old initialiser, a change in those lists replaces what was stored,
            // including rows written by any other code.
            result.Add("delete from t_SYS_UserGroupPermission");

            //写入开发者菜单权限
            string sqlGenUserGroupAuth = "";
            // sa again receives the entire Menu tree, while the other groups take their own
            // entries from MenuAuth.
            sqlUserGroupAuth(Menu, ref sqlGenUserGroupAuth, "sa", string.Empty);
            result.Add(sqlGenUserGroupAuth);
            _db.ExecuteSqlTran_1(result);

            //写入游客权限
            sqlGenUserGroupAuth = "";
            // Guest rows are the MenuAuth entries named 'default' ignoring case, written under the
            // 'default' group created above.
            List<MenuAuthModel> AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "default").ToList();
            sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "default", string.Empty);
            result.Add(sqlGenUserGroupAuth);
            _db.ExecuteSqlTran_1(result);

            //写入level-1权限
            result.Clear();
            sqlGenUserGroupAuth = "";
            // Each level group's rows go out in their own call after the list is cleared. If one
            // group's batch fails, the groups already written stay as they are.
            AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "level-1").ToList();
            sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "level-1", string.Empty);
            result.Add(sqlGenUserGroupAuth);
            _db.ExecuteSqlTran_1(result);

            //写入level-2权限
            result.Clear();
            sqlGenUserGroupAuth = "";
            AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "level-2").ToList();
            sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "level-2", string.Empty);
            result.Add(sqlGenUserGroupAuth);
            _db.ExecuteSqlTran_1(result);

            //写入level-3权限
            result.Clear();
            sqlGenUserGroupAuth = "";
            AuthAdd = MenuAuth.Where(w => w.Name.ToLower() == "level-3").ToList();
            sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, "level-3", string.Empty);
            result.Add(sqlGenUserGroupAuth);
            _db.ExecuteSqlTran_1(result);
            sb.Clear();
            result.Clear();


            //写入其它的权限
            foreach (MenuAuthModel menu in MenuAuth)
            {            
                // Names are compared in lower case. Entries for the built-in groups were handled
                // above, and an entry named 'sa' is skipped entirely because sa takes the Menu
                // tree instead.
                if (menu.Name.ToLower() == "sa" || menu.Name.ToLower() == "level-1" || menu.Name.ToLower() == "level-2" || menu.Name.ToLower() == "level-3" || menu.Name.ToLower() == "default")
                    continue;

                // For any other name, a group is created when missing, using the lower-cased name
                // as its number, name and display text. It is valid and not default.
                sb.AppendFormat(@"
                         if (select count(*) from t_SYS_UserGroup where UserGroupNo = '{0}') < 1
                           begin
                               -- 不存在用户组default，新建default用户组
                                insert into t_SYS_UserGroup (
                                              [UserGroupNo]
                                              ,[UserGroupName]
                                              ,[UserGroupNameText]
                                              ,[Notes]
                                              ,[CreateTime]
                                              ,[UpdateTime]
                                              ,[IsValid]
                                              ,[IsDefault]) values 
                                          (
                                              '{0}'
                                              ,'{0}'
                                              ,'{0}'
                                              ,''
                                              ,getdate()
                                              ,getdate()
                                              ,1
                                              ,0
                                          )
                           end                   
                    ", SqlText(menu.Name.ToLower()));
                result.Add(sb.ToString());
                sqlGenUserGroupAuth = "";
                // Each visit writes the rows of this entry only, so a name that appears twice in
                // MenuAuth has the rows of both entries written once.
                AuthAdd = new List<MenuAuthModel>() { menu };
                // Rows are written under the lower-cased name, so entries named 'Ops' and 'ops'
                // end up in the same group.
                sqlUserGroupAuth(AuthAdd, ref sqlGenUserGroupAuth, menu.Name.ToLower(), string.Empty);
                result.Add(sqlGenUserGroupAuth);
            }
            // All remaining groups and their rows are sent in one final call.
            _db.ExecuteSqlTran_1(result);
        }

        /// <summary>
        /// 把菜单转换为生成权限数据库表的SQL语句
        /// </summary>
        /// <param name="menuAuth"></param>
        /// <param name="sqlGenUserGroupAuth"></param>
        /// <param name="userGroupNo"></param>
        /// <param name="parentAuthNo"></param>
        private void sqlUserGroupAuth(IList<MenuAuthModel> menuAuth, ref string sqlGenUserGroupAuth, string userGroupNo, string parentAuthNo)
        {
            // Walks the tree depth-first, so each node's own row comes before its children's rows.
            // Only nodes with a MenuNo and IsDisplay exactly "1" produce a row, but the children
            // of a node without a row are still visited. Example: for group level-1, root A shown
            // with child B shown gives rows (level-1, A, '') and then (level-1, B, A).
            foreach (MenuAuthModel auth in menuAuth)
            {
                // The node's MenuNo is stored in the AuthNo column. The MenuNo column is left out
                // of the insert, so it keeps the column's null.
                if (!string.IsNullOrEmpty(auth.MenuNo) && (auth.IsDisplay == "1"))
                {
                    // Type is written as a quoted literal and converted by the server into the
                    // tinyint AuthType column. A value outside 0 to 255 makes the whole batch
                    // fail. A null IsEnable or RoleNo is formatted as an empty string
                    // and is stored as ''.
                    sqlGenUserGroupAuth += string.Format(@"
                insert into [t_SYS_UserGroupPermission] ([UserGroupNo],[AuthNo],[ParentAuthNo],[AuthType],[IsDisplay],[IsEnable],[RoleNo],[CreateTime]) 
                values ( '{0}','{1}','{2}','{3}','{4}','{5}','{6}',getdate() )"
                    , SqlText(userGroupNo), SqlText(auth.MenuNo), SqlText(parentAuthNo), auth.Type, SqlText(auth.IsDisplay), SqlText(auth.IsEnable), SqlText(auth.RoleNo));
                }

                // Children are visited with this node's MenuNo as their ParentAuthNo, even when
                // this node wrote no row. A null MenuNo passes through SqlText as null and is
                // written as ''.
                if ((auth.menuAuthModels != null) && (auth.menuAuthModels.Count > 0))
                {
                    sqlUserGroupAuth(auth.menuAuthModels, ref sqlGenUserGroupAuth, userGroupNo, auth.MenuNo);
                }
            }
        }

        /// <summary>
        /// 根据用户名获取权限菜单
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public DataTable GetAuthorityMenu(string UserName)
        {
            StringBuilder sb = new StringBuilder();

            // With no user name, the rows of every group that is both default and valid are
            // returned as stored. Items granted to several default groups are not merged.
            if (string.IsNullOrEmpty(UserName))
            {
                sb.Append(@"
                    select id, UserGroupNo, MenuNo, AuthNo, ParentAuthNo, AuthType, IsDisplay, IsEnable, RoleNo from t_SYS_UserGroupPermission
                    where UserGroupNo in 
                    (
                        select UserGroupNo from t_SYS_UserGroup where IsDefault=1 and IsValid=1
                    ) ");
            }
            else//必须是登录的用户才能赋予权限
            {
                // For a logged-in user, rows of every valid group mapped to the name are merged by
                // item. max on the nvarchar IsDisplay and IsEnable compares as text, so '1' beats
                // '0' when two groups grant the same item. The condition on B.IsValid drops
                // mappings to group numbers absent from t_SYS_UserGroup, so the left join keeps
                // only matched groups. These columns lack id and UserGroupNo, which the anonymous
                // branch returns.
                sb.AppendFormat(@"
                                  select MenuNo, AuthNo, ParentAuthNo, AuthType, max(IsDisplay) IsDisplay, max(IsEnable) IsEnable, RoleNo from (
                                   select id, UserGroupNo,MenuNo, AuthNo, ParentAuthNo, AuthType, IsDisplay, IsEnable, RoleNo from t_SYS_UserGroupPermission
                                                      where UserGroupNo in 
                                                      (
                                                          select A.UserGroupNo from t_SYS_UserGroupMapping A
                                                          left join t_SYS_UserGroup B
                                                          on A.UserGroupNo = B.UserGroupNo
                                                          where A.UserName='{0}' and B.IsValid=1
                                                      )
                                  ) a
                                  group by MenuNo,AuthNo, ParentAuthNo, AuthType, RoleNo", SqlText(UserName));
            }
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 获取具体的权限菜单
        /// </summary>
        /// <param name="userGroupNo"></param>
        /// <returns></returns>
        public DataTable GetAuthMenu(string userGroupNo)
        {
            StringBuilder sb = new StringBuilder();
            // Exact match on one group number, with no merging across groups. Unlike
            // GetAuthorityMenu, RoleNo is not selected.
            sb.Append($@"
                    select id, UserGroupNo,MenuNo, AuthNo, ParentAuthNo, AuthType, IsDisplay, IsEnable from t_SYS_UserGroupPermission
                    where UserGroupNo = '{SqlText(userGroupNo)}' ");
            return _db.ExecuteDataTable(sb.ToString());
        }

        /// <summary>
        /// 获取权限对应表
        /// </summary>
        /// <returns></returns>
        private DataTable GetAuthority()
        {
            // Returns every (group, menu) pair with no filter.
            string sql = " select UserGroupNo,MenuNo from t_SYS_UserGroupPermission ";
            return _db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside a '...' literal: O'Brien becomes
            // O''Brien. Only quotes are changed. Null comes back as null, which string.Format
            // prints as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
    }



}
