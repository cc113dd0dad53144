/*
 * Provides a form, exported to MEF under the name MI051306, whose single button restores the
 * authority setup. The importing constructor stores the shared dictionaries in the inherited
 * fields, and Load builds the business objects from the configuration. The click handler runs
 * B_Login.Reset, then rebuilds the user group authority table and its rows from two menu role
 * lists.
 */
using FilesOperation;
using MenuRole.BLL;
using MenuRole.Menu;
using MenuRole.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace MenuRole.Forms
{
    [Export(typeof(ComponentParts.IFormManageCompose))]
    [ExportMetadata("name", "MI051306")]
    public partial class frm_RoleInit : frm_template
    {
        /// <summary>
        /// Both stay null until Load finds a non-empty configuration; the click handler checks only
        /// b_Login before using both.
        /// </summary>
        B_Login b_Login;
        B_Menu b_Menu;
        public frm_RoleInit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF calls this constructor and fills the inherited fields that the frm_template Load
        /// handler also reads for translation and button permissions.
        /// </summary>
        [ImportingConstructor]
        public frm_RoleInit([Import("SystemConfig")] Dictionary<string, string> dicConfig,
                              [Import("LoginUser")] Dictionary<string, string> dicLoginUser,
                              [Import("Languages")] Dictionary<string, Hashtable> dicLanguages)
        {
            try
            {
                InitializeComponent();

                this.dicConfig = dicConfig;
                this.dicLoginUser = dicLoginUser;
                this.dicLanguages = dicLanguages;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        private void frm_RoleInit_Load(object sender, EventArgs e)
        {
            try
            {
                // With a null or empty configuration both objects stay null, and the reset button
                // then does nothing.
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                    b_Menu = new B_Menu(dicConfig);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReset_Click(object sender, EventArgs e)
        {
            try
            {
                if (b_Login != null)
                {
                    // A failed reset stops here, so the authority table is not rebuilt.
                    if (!b_Login.Reset())
                    {
                        MessageBox.Show("恢复出厂设置失败");
                        return;
                    }
                    MenuCommon menuCom = new MenuCommon();

                    // The table is created before its rows are written; the lists are passed as
                    // mtModels then opModels, the reverse of the order they were fetched in.
                    b_Menu.CreateUserGroupAuthorityTable();
                    List<MenuAuthModel> opModels = menuCom.GetMenuRoles("2");
                    List<MenuAuthModel> mtModels = menuCom.GetMenuRoles("1");

                    b_Menu.CreateUserGroupAuthorityInfo(mtModels, opModels);

                    MessageBox.Show("恢复出厂设置成功");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
    }
}
