/*
 * Base form for the MEF-composed forms: it holds the configuration, login and language
 * dictionaries a subclass receives, and on Load it translates the UI and loads the user's button
 * permissions. Translation takes two lookups: form name plus control name give a word code through
 * listWordLangMapping, read from an XML file, and the word code gives text through the
 * dicLanguages table chosen by the "Language" config value. The mapping must be loaded before
 * SetLanguage walks the controls and strips. Permissions come from the menu authority tree in
 * authList, which GetAuthList searches for a menu's displayed, enabled buttons.
 */
using FilesOperation;
using MenuRole.Common;
using MenuRole.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ComponentParts;
using System.Xml;
using System.IO;
using System.Reflection;

namespace MenuRole.Forms
{
    public partial class frm_template : IFormManageCompose
    {
        #region 外部数据
        /// <summary>
        /// 系统配置参数
        /// </summary>
        protected Dictionary<string, string> dicConfig;

        /// <summary>
        /// 语言参数
        /// </summary>
        protected Dictionary<string, Hashtable> dicLanguages;

        /// <summary>
        /// 登录参数
        /// </summary>
        protected Dictionary<string, string> dicLoginUser;

        /// <summary>
        /// 翻译语言映射Model
        /// </summary>
        protected List<WordLangMappingModel> listWordLangMapping;
        #endregion

        /// <summary>
        /// 权限按钮
        /// </summary>
        protected List<MenuParamModel> authList;

        protected IComposeEvent.ActionParamsEventArgs backEvent;
        public frm_template()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs before a subclass's own Load handler, because the base constructor's
        /// InitializeComponent subscribes it first.
        /// </summary>
        private void frm_template_Load(object sender, EventArgs e)
        {
            try
            {
                // A fresh empty list is created on every Load, so the early return in
                // LoadFormWordMapping does not skip the file read here.
                listWordLangMapping = new List<WordLangMappingModel>();
                //加载翻译语言映射列表
                LoadFormWordMapping();
                // Uses the mapping just loaded; with an empty list every lookup returns an empty
                // string and texts stay as designed. authList is then loaded only when still null
                // and the config and a UserName entry exist, so a list set earlier is kept.
                SetLanguage();
                //登录用户的按钮权限
                if (authList == null && dicConfig != null && dicConfig.Count > 0 && dicLoginUser != null && dicLoginUser.ContainsKey("UserName"))
                    authList = new Menu.MenuCommon().GetLoginAuthMenuList(new BLL.B_Menu(dicConfig).GetAuthorityMenu(dicLoginUser["UserName"]));
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 加载窗体名与控件名与单词的翻译映射对照表
        /// </summary>
        protected void LoadFormWordMapping()
        {
            try
            {
                // Returns early when entries are already present, keeping a mapping read once.
                if (listWordLangMapping != null && listWordLangMapping.Count > 0) { return; }

                // A missing file is not an error: the list stays empty and controls keep their
                // designer text.
                string filePath = Mtd.AssemblyDirectory + "\\Xml\\FormWordLanguageMapping.xml";
                if (File.Exists(filePath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePath);

                    XmlNode xnode = xmlDoc.SelectSingleNode("Root");
                    listWordLangMapping.Clear();
                    WordLangMappingModel model;

                    // Expects Root, then one element per form with a Name attribute, each holding
                    // elements with ControlName and WordCode attributes; every control element
                    // becomes one entry tagged with its form's name. A missing attribute throws,
                    // is logged, and leaves only the entries added before it.
                    foreach (XmlNode xFormNode in xnode.ChildNodes)
                    {
                        foreach (XmlNode xControlNode in xFormNode.ChildNodes)
                        {
                            model = new WordLangMappingModel();
                            model.FormName = xFormNode.Attributes["Name"].Value;
                            model.ControlName = xControlNode.Attributes["ControlName"].Value;
                            model.WordCode = xControlNode.Attributes["WordCode"].Value;

                            listWordLangMapping.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        protected void SetLanguage()
        {
            try
            {
                ChgLang(this);
                // Both passes are needed because strips and context menus are not reached through
                // the Controls collection.
                ChgStripLang();
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, errors are shown to the user instead of logged.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets ctl's own Text first, then handles its direct children, then recurses into every
        /// child, so nested containers are covered. The child branches match only the exact types
        /// Label, Button, DataGridView and CheckBox, since GetType() is compared. Every lookup uses
        /// this form's Name, not the child's parent.
        /// </summary>
        private void ChgLang(Control ctl)
        {
            string name = string.Empty;
            string text = string.Empty;

            name = ctl.Name;
            text = GetWordTextByFormControlName(this.Name, name);
            // Translations may contain a literal backslash-r backslash-n, which becomes a real
            // line break; for example a stored "Start\r\nDate" shows on two lines. An empty
            // translation keeps the current Text.
            ctl.Text = string.IsNullOrEmpty(text) ? ctl.Text : text.Replace("\\r\\n", "\r\n");

            foreach (Control childCtl in ctl.Controls)
            {
                if (childCtl.GetType() == typeof(Label))
                {
                    name = childCtl.Name;
                    text = GetWordTextByFormControlName(this.Name, name);

                    if (!string.IsNullOrEmpty(text))
                    {
                        text = text.Replace("\\r\\n", "\r\n");
                        childCtl.Text = text;
                    }
                }
                else if (childCtl.GetType() == typeof(Button))
                {
                    name = childCtl.Name;
                    text = GetWordTextByFormControlName(this.Name, name);

                    if (!string.IsNullOrEmpty(text))
                    {
                        text = text.Replace("\\r\\n", "\r\n");
                        childCtl.Text = text;
                    }
                }
                else if (childCtl.GetType() == typeof(DataGridView))
                {
                    // Grid columns are not controls, so their header text is set here by column
                    // Name.
                    foreach (DataGridViewColumn column in ((DataGridView)childCtl).Columns)
                    {
                        name = column.Name;
                        text = GetWordTextByFormControlName(this.Name, name);

                        if (!string.IsNullOrEmpty(text))
                        {
                            text = text.Replace("\\r\\n", "\r\n");
                            column.HeaderText = text;
                        }
                    }
                }
                else if (childCtl.GetType() == typeof(CheckBox))
                {
                    name = childCtl.Name;
                    text = GetWordTextByFormControlName(this.Name, name);

                    if (!string.IsNullOrEmpty(text))
                    {
                        text = text.Replace("\\r\\n", "\r\n");
                        childCtl.Text = text;
                    }
                }

                // The recursion also reruns the top lines on the child, so labels, buttons and
                // check boxes are looked up again with the same result.
                ChgLang(childCtl);
            }
        }

        private void ChgStripLang()
        {
            // Context menus and status strips are found through reflection over the non-public
            // instance fields of the runtime type, which include the designer-generated fields of
            // the subclass. Fields are matched by their simple type name.
            FieldInfo[] fieldInfos = this.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                string fieldType = fieldInfos[i].FieldType.Name;
                switch (fieldType)
                {
                    case "ContextMenuStrip":
                        //右键菜单
                        ContextMenuStrip csMenu = (ContextMenuStrip)fieldInfos[i].GetValue(this);
                        // Only the strip's direct Items are visited.
                        foreach (ToolStripItem item in csMenu.Items)
                        {
                            string text = GetWordTextByFormControlName(this.Name, item.Name);

                            if (!string.IsNullOrEmpty(text))
                            {
                                item.Text = text.Replace("\\r\\n", "\r\n");
                            }
                        }
                        break;
                    case "StatusStrip":
                        //更新状态栏的翻译
                        StatusStrip statusStrip = (StatusStrip)fieldInfos[i].GetValue(this);
                        foreach (var item in statusStrip.Items)
                        {
                            // Only exact ToolStripStatusLabel items are translated, and unlike the
                            // other paths the literal \r\n is not converted.
                            if (item.GetType() == typeof(ToolStripStatusLabel))
                            {
                                ToolStripStatusLabel statusLabel = (ToolStripStatusLabel)item;
                                string text = GetWordTextByFormControlName(this.Name, statusLabel.Name);
                                statusLabel.Text = string.IsNullOrEmpty(text) ? statusLabel.Text : text;
                            }
                        }
                        continue;
                }
            }
        }

        /// <summary>
        /// 根据翻译代码获得对应单词
        /// </summary>
        /// <param name="wordCode">翻译代码</param>
        /// <returns>对应单词</returns>
        public string GetWordByCode(string wordCode, string msg)
        {
            try
            {
                // Every failure path returns msg, so the caller supplies its own fallback.
                // Example: Language "en" with dicLanguages["en"]["W01"] = "Save" returns "Save"
                // for W01; an unknown code, a missing or empty table, or a null value returns msg.
                string lang = dicConfig != null && dicConfig.ContainsKey("Language") ? dicConfig["Language"] : string.Empty;
                if (string.IsNullOrEmpty(lang) || dicLanguages == null || dicLanguages.Count <= 0 || !dicLanguages.ContainsKey(lang))
                {
                    return msg;
                }

                Hashtable lanDic = dicLanguages[lang];
                if (lanDic == null || lanDic.Count <= 0)
                {
                    return msg;
                }
                else
                {
                    if (lanDic.ContainsKey(wordCode))
                    {
                        return lanDic[wordCode] != null ? lanDic[wordCode].ToString() : msg;
                    }
                    else
                    {
                        return msg;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                return msg;
            }
        }

        /// <summary>
        /// 根据窗体名与控件名获得翻译
        /// </summary>
        /// <param name="formName">窗体名称</param>
        /// <param name="ControlName">控件名称</param>
        /// <returns>翻译后的单词</returns>
        protected string GetWordTextByFormControlName(string formName, string ControlName)
        {
            try
            {
                if (listWordLangMapping == null) { return string.Empty; }

                // Find returns the first entry matching both names, so later duplicates in the XML
                // are ignored.
                WordLangMappingModel model = listWordLangMapping.Find((o) => { return o.FormName == formName && o.ControlName == ControlName; });
                if (model != null)
                {
                    // The word code is passed as the fallback, so a mapped control whose code has
                    // no translation gets the code itself as its text instead of keeping its
                    // designer text.
                    return GetWordByCode(model.WordCode, model.WordCode);
                }
                else
                {
                    // An unmapped control gives an empty string, which callers read as keeping the
                    // current text.
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// 设置小数位数
        /// </summary>
        /// <param name="ctl">控件</param>
        public void SetDecimalDigit(Control ctl)
        {
            try
            {
                // Stays 0 decimal places when the setting does not split into exactly four parts.
                int digit = 0;
                if (!dicConfig.ContainsKey("DecimalDigit"))
                {
                    return;
                }

                // The value is split on '-' and only the fourth part is used; for example
                // "2-2-4-3" gives digit 3 and format "N3", three decimals with group separators.
                List<string> configDigitList = dicConfig["DecimalDigit"].Split('-').ToList();
                if (configDigitList.Count == 4)
                {
                    digit = int.Parse(configDigitList[3]);
                }
                foreach (Control c in ctl.Controls)
                {
                    //列样式设定
                    if (c is DataGridView)
                    {
                        foreach (DataGridViewColumn item in ((DataGridView)c).Columns)
                        {
                            if (item.ValueType != null)
                            {
                                // Only columns whose ValueType is decimal or double get the
                                // format; columns with no ValueType are skipped.
                                if (item.ValueType.ToString() == "System.Decimal" || item.ValueType.ToString() == "System.Double")
                                {
                                    item.DefaultCellStyle.Format = ("N" + digit);
                                }
                            }
                        }
                    }
                    // Recurses into every child so grids inside panels or tabs are reached.
                    SetDecimalDigit(c);

                }
            }
            catch(Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                // A fourth part that does not parse as an integer throws, is logged and shown, and
                // stops formatting for the remaining controls.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 获取权限列表                               
        /// </summary>
        /// <param name="menuNo">菜单编号</param>
        /// <returns>菜单按钮权限列表</returns>
        public List<string> GetAuthList(string menuNo)
        {
            // Returns an empty list, never null, when authList is missing or empty or the search
            // fails.
            List<string> roleList = new List<string>();
            try
            {
                if(authList != null && authList.Count > 0)
                {
                    GetRoleList(authList, menuNo, ref roleList);
                }
            }catch(Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
            return roleList;
        }

        /// <summary>
        /// 获取菜单下的有权限的按钮
        /// </summary>
        /// <param name="menuParams">菜单按扭布局</param>
        /// <param name="menuNo">菜单编号</param>
        /// <param name="roleList">菜单下已分配的按钮</param>
        private void GetRoleList(List<MenuParamModel> menuParams, string menuNo, ref List<string> roleList)
        {
            try
            {
                // Depth-first search of the menu tree: a node with the requested MenuNo that is
                // displayed and enabled ("1") hands its children to AddRoleList, and its subtree
                // is not searched further. Any other node, including a matching but disabled one,
                // is searched through its children. Several matching nodes each add their buttons,
                // so roleList can hold duplicates.
                foreach (MenuParamModel menuParam in menuParams)
                {
                    //找到当前菜单，记录下当前菜单下按钮的权限
                    if (menuParam.MenuNo == menuNo && menuParam.IsDisplay == "1" && menuParam.IsEnable == "1")
                    {
                        AddRoleList(menuParam.menuParamModels, ref roleList);
                    }
                    else
                    {
                        if (menuParam.menuParamModels != null && menuParam.menuParamModels.Count > 0)
                        {
                            GetRoleList(menuParam.menuParamModels, menuNo, ref roleList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 添加角色
        /// </summary>
        /// <param name="menuParams">菜单按扭布局</param>
        /// <param name="roleList">菜单下已分配的按钮</param>
        private void AddRoleList(List<MenuParamModel> menuParams, ref List<string> roleList)
        {
            try
            {
                // Walks the subtree below a matched menu; a node not displayed or not enabled is
                // skipped with all its descendants. Children are added before their parent, and
                // only Button nodes add their RoleNo.
                foreach (MenuParamModel menuParam in menuParams)
                {
                    if (menuParam.IsDisplay == "1" && menuParam.IsEnable == "1")
                    {
                        if (menuParam.menuParamModels != null && menuParam.menuParamModels.Count > 0)
                        {
                            AddRoleList(menuParam.menuParamModels, ref roleList);
                        }
                        if (menuParam.Type == MenuType.Button)
                        {
                            roleList.Add(menuParam.RoleNo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }
    }
}
