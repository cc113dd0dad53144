/*
 * Makes menu loading available to a MEF host: the class is exported as an IActionCompose tagged
 * "MenuData" and receives the "SystemConfig" dictionary through its constructor. With a non-empty
 * config, construction creates the B_Menu and MenuCommon helpers and runs LoadMenu. LoadMenu, when
 * B_Menu.IsCreateUserAuthTable returns true, creates the user group authority table and passes
 * both XML menu trees to B_Menu. Action then builds a feature list from the config and returns the
 * menu tree filtered by that list through MenuCommon.GetInitLoadMenus.
 */
using ComponentParts;
using MenuRole.BLL;
using MenuRole.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using FilesOperation;

namespace MenuRole.Menu
{
    [Export(typeof(IActionCompose))]
    [ExportMetadata("name", "MenuData")]
    public class MenuData : IActionCompose
    {
        private B_Menu b_Menu;
        private MenuCommon menuCommon;
        private Dictionary<string, string> dicConfig;
        [ImportingConstructor]
        public MenuData([Import("SystemConfig")]Dictionary<string, string> dicConfig)
        {
            try
            {
                // With a null or empty config nothing is set up. menuCommon then stays null, so
                // Action throws inside its try, logs the error and returns an empty list.
                if(dicConfig!=null&& dicConfig.Count>0)
                {

                    this.dicConfig = dicConfig;
                    b_Menu = new B_Menu(dicConfig);
                    menuCommon = new MenuCommon();
                    LoadMenu();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 首次登录加载菜单信息
        /// </summary>
        public void LoadMenu()
        {
            try
            {
                if (b_Menu != null && b_Menu.IsCreateUserAuthTable())
                {
                    b_Menu.CreateUserGroupAuthorityTable();
                    // "2" reads menuAuth.xml with the flags it contains; "1" reads menu.xml with
                    // the flags forced to "1". Both trees are passed to
                    // CreateUserGroupAuthorityInfo.
                    var menuRoles = menuCommon.GetMenuRoles("2");
                    var menu = menuCommon.GetMenuRoles("1");
                    b_Menu.CreateUserGroupAuthorityInfo(menu, menuRoles);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// args is not read; the result depends only on the config captured at construction.
        /// </summary>
        public override object Action(params object[] args)
        {
            List<MenuParamModel> menuParams = new List<MenuParamModel>();
            try
            {
                //获取菜单信息
                List<string> ListFeatures = new List<string>()
{""};
                // The list starts with "", so menu items without a Features attribute always pass;
                // each check below can add one letter.
                if (dicConfig!=null&& dicConfig.Count>0)
                {
                    if (dicConfig.ContainsKey("FanSupplySystem") && dicConfig["FanSupplySystem"]!=null&& dicConfig["FanSupplySystem"] == "Y")
                    {
                        ListFeatures.Add("B");
                    }
                    // "S" is added when BlankingWay is exactly three characters with a 'Y' in any
                    // position, for example "NYN".
                    if (dicConfig.ContainsKey("BlankingWay") && dicConfig["BlankingWay"] != null && dicConfig["BlankingWay"].ToCharArray().Length==3)
                    {
                        char[] bBlankingWay = dicConfig["BlankingWay"].ToCharArray();
                        if (bBlankingWay[0] == 'Y'|| bBlankingWay[1] == 'Y'|| bBlankingWay[2] == 'Y')
                        {
                            ListFeatures.Add("S");
                        }
                    }
                    // "C" needs AutoCheckScaleParam to split on ',' and '-' into exactly four
                    // parts and MiddleBucket to be three characters long. A first part of "Y", or
                    // any 'Y' in MiddleBucket, then adds it. Example: "Y,1-2,3" with "NNN" gives
                    // "C", but with no MiddleBucket entry no "C" is added.
                    if (dicConfig.ContainsKey("AutoCheckScaleParam") && dicConfig["AutoCheckScaleParam"] != null && dicConfig["AutoCheckScaleParam"].Split(',','-').Length==4 && dicConfig.ContainsKey("MiddleBucket") && dicConfig["MiddleBucket"] != null && dicConfig["MiddleBucket"].ToCharArray().Length == 3)
                    {
                        string[] autoCheckScaleParam = dicConfig["AutoCheckScaleParam"].Split(',', '-');
                        char[] middleBucket = dicConfig["MiddleBucket"].ToCharArray();
                        if (autoCheckScaleParam[0] == "Y" || middleBucket[0]=='Y'|| middleBucket[1]=='Y' || middleBucket[2] == 'Y')
                        {
                            ListFeatures.Add("C");
                        }
                    }
                    if (dicConfig.ContainsKey("FeedingMotorExist") && dicConfig["FeedingMotorExist"] != null && dicConfig["FeedingMotorExist"] == "Y")
                    {
                        ListFeatures.Add("M");
                    }
                }

                menuParams = menuCommon.GetInitLoadMenus(ListFeatures);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
            return menuParams;
        }
    }
}
