/*
 * Builds menu trees from two XML files beside the assembly and from a role DataTable, and sets
 * display and enable flags on those trees. The XML readers walk the elements recursively and turn
 * each one into a MenuParamModel or a MenuAuthModel. The MenuParamModel readers also sort each
 * level by Sort, and GetXElement can drop elements by whether IsValid is present and by a feature
 * list. SetMenuRole copies flags from table rows onto an existing tree, while GetLoginAuthMenuList
 * builds a tree from the table alone by following ParentAuthNo links. Every public method catches
 * and logs its own exceptions, so callers get an empty or partly built result instead of an error.
 */
using ComponentParts;
using MenuRole.BLL;
using MenuRole.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MenuRole.Menu
{
    public class MenuCommon
    {
        /// <summary>
        /// Both paths are fixed once per process from the assembly directory; every reader below
        /// returns an empty list when the file at its path does not exist.
        /// </summary>
        public static readonly string xmlFilePathMenu = Common.Mtd.AssemblyDirectory + "\\Xml\\menu.xml";
        public static readonly string xmlFilePathMenuAuth = Common.Mtd.AssemblyDirectory + "\\Xml\\menuAuth.xml";
        #region [设置菜单权限]

        /// <summary>
        /// 设置菜单权限
        /// </summary>
        /// <param name="dtMenuRole"></param>
        /// <param name="menuXmlList"></param>
        /// <param name="parentAuthNo"></param>
        public void SetMenuRoleold(DataTable dtMenuRole, List<MenuParamModel> menuXmlList, string parentAuthNo)
        {
            try
            {
                // Only the given level is updated; child lists are not visited, unlike
                // SetMenuRole.
                foreach (var mpm in menuXmlList)
                {
                    // A row counts only when AuthNo matches MenuNo and ParentAuthNo matches
                    // parentAuthNo, both compared case-insensitively; with several matches the
                    // first in table order wins.
                    var r = dtMenuRole.AsEnumerable()
                        .Where(w => w.Field<string>("AuthNo").ToLower() == mpm.MenuNo.ToLower()
                        && w.Field<string>("ParentAuthNo").ToLower() == parentAuthNo.ToLower())
                        .Select(s => new { IsDisplay = s.Field<string>("IsDisplay"), IsEnable = s.Field<string>("IsEnable") })
                        .FirstOrDefault();
                    if (r != null)
                    {
                        // Empty or null flags become "0", and a menu with no matching row gets "0"
                        // for both flags in the else branch, so every visited item ends with a
                        // non-empty value.
                        mpm.IsDisplay = string.IsNullOrEmpty(r.IsDisplay) ? "0" : r.IsDisplay;
                        mpm.IsEnable = string.IsNullOrEmpty(r.IsEnable) ? "0" : r.IsEnable;
                    }
                    else
                    {
                        mpm.IsDisplay = "0";
                        mpm.IsEnable = "0";
                    }
                }
            }
            catch (Exception ee)
            {
                // A failure stops the loop: items already visited keep their new flags, and the
                // rest keep whatever they had.
                FilesOperation.Log.GetIns().WriteErrorLog(ee);
            }
        }

        #endregion

        /// <summary>
        /// 设置菜单权限
        /// </summary>
        /// <param name="dtMenuRole"></param>
        /// <param name="menuXmlList"></param>
        public void SetMenuRole(DataTable dtMenuRole, List<MenuParamModel> menuXmlList)
        {
            try
            {
                // Walks the tree depth first and matches each item on AuthNo alone, so one row
                // sets the flags of every item with that MenuNo, wherever it sits in the tree.
                foreach (var mpm in menuXmlList)
                {
                    // Defaults stay "0" when no row matches.
                    string isDisplay = "0";
                    string isEnable = "0";
                    foreach (DataRow row in dtMenuRole.Rows)
                    {
                        // The match is case-insensitive, and break keeps the first matching row in
                        // table order. Example: with rows "m01" then "M01", an item with MenuNo
                        // "M01" takes its flags from the "m01" row.
                        if (row["AuthNo"].ToString().ToLower() == mpm.MenuNo.ToLower())
                        {
                            isDisplay = row["IsDisplay"].ToString();
                            isEnable = row["IsEnable"].ToString();
                            break;
                        }
                    }
                    // A DBNull column becomes an empty string through ToString and is then mapped
                    // to "0" here.
                    mpm.IsDisplay = string.IsNullOrEmpty(isDisplay) ? "0" : isDisplay;
                    mpm.IsEnable = string.IsNullOrEmpty(isEnable) ? "0" : isEnable;
                    if (mpm.menuParamModels != null && mpm.menuParamModels.Count > 0)
                    {
                        // Each recursive call has its own try, so an exception in a subtree is
                        // logged there and the loop over siblings at this level goes on.
                        SetMenuRole(dtMenuRole, mpm.menuParamModels);
                    }
                }
            }
            catch (Exception ee)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ee);
            }
        }

        /// <summary>
        /// 获取菜单信息
        /// </summary>
        /// <returns></returns>
        public List<MenuParamModel> GetMenus()
        {
            List<MenuParamModel> menuParams = new List<MenuParamModel>();
            try
            {
                if (File.Exists(xmlFilePathMenu))
                {
                    XDocument xdoc = XDocument.Load(xmlFilePathMenu);
                    if (xdoc != null)
                    {
                        XElement root = xdoc.Root;
                        // Passing null as the feature list turns off feature filtering, so every
                        // element that carries an IsValid attribute is kept.
                        GetXElement(root, menuParams, null);
                        // OrderBy is stable, so top-level items with equal Sort keep their file
                        // order; children were already sorted inside GetXElement.
                        menuParams = menuParams.OrderBy(b => b.Sort).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
            // Empty when the file is missing or loading throws.
            return menuParams;
        }

        /// <summary>
        /// 设备首次加载时,获取菜单信息
        /// </summary>
        /// <returns></returns>
        public List<MenuParamModel> GetInitLoadMenus(List<string> ListFeatures)
        {
            List<MenuParamModel> menuParams = new List<MenuParamModel>();
            try
            {
                if (File.Exists(xmlFilePathMenu))
                {
                    XDocument xdoc = XDocument.Load(xmlFilePathMenu);
                    if (xdoc != null)
                    {
                        XElement root = xdoc.Root;
                        // Same walk as GetMenus, but each element is kept only if its Features
                        // value, or "" when the attribute is absent, is an exact entry of
                        // ListFeatures.
                        GetXElement(root, menuParams, ListFeatures);
                        menuParams = menuParams.OrderBy(b => b.Sort).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
            return menuParams;
        }

        private void GetXElement(XElement root, List<MenuParamModel> menuParams, List<string> ListFeatures)
        {
            try
            {
                foreach (XElement el in root.Elements())
                {
                    XAttribute aIsValid = el.Attribute("IsValid");
                    // Only the presence of the attribute is tested, not its value; an element
                    // without IsValid is skipped together with its whole subtree.
                    if (aIsValid != null)
                    {
                        MenuParamModel mpm = new MenuParamModel();
                        mpm.menuParamModels = new List<MenuParamModel>();
                        // Stays empty when the element has no Features attribute, and that empty
                        // string is what the filter below looks up.
                        string features = "";
                        if (el.Attribute("MenuNo") != null) { mpm.MenuNo = el.Attribute("MenuNo").Value; }
                        if (el.Attribute("RoleNo") != null) { mpm.RoleNo = el.Attribute("RoleNo").Value; }
                        if (el.Attribute("MenuText") != null) { mpm.MenuText = el.Attribute("MenuText").Value; }
                        if (el.Attribute("WordCode") != null) { mpm.WordCode = el.Attribute("WordCode").Value; }
                        if (el.Attribute("Features") != null) { features = el.Attribute("Features").Value; }
                        int iSort;
                        // A missing or non-numeric Sort leaves the model's default, and the item
                        // is then ordered by that default.
                        if (el.Attribute("Sort") != null && int.TryParse(el.Attribute("Sort").Value, out iSort))
                        { mpm.Sort = iSort; }
                        mpm.IsValid = el.Attribute("IsValid").Value;
                        int iType;
                        // Type is set only for integers that are defined MenuType values; any
                        // other value leaves the default.
                        if (el.Attribute("Type") != null && int.TryParse(el.Attribute("Type").Value, out iType) && Enum.IsDefined(typeof(MenuType), iType))
                        { mpm.Type = (MenuType)iType; }
                        if (el.Attribute("MenuPath") != null) { mpm.MenuPath = el.Attribute("MenuPath").Value; }
                        // Flags start at "0"; SetMenuRole in this class can overwrite them from a
                        // role table.
                        mpm.IsDisplay = "0";
                        mpm.IsEnable = "0";
                        if (el.Elements().Count() > 0)
                        {
                            // Children are built with the same feature list before the parent
                            // itself is filtered, so a rejected parent also discards its accepted
                            // children.
                            GetXElement(el, mpm.menuParamModels, ListFeatures);
                            mpm.menuParamModels = mpm.menuParamModels.OrderBy(b => b.Sort).ToList();
                        }
                        if (ListFeatures != null)
                        {
                            // The match is exact and case-sensitive. Example: ListFeatures {"",
                            // "B"} keeps Features="B" and elements with no Features attribute, but
                            // drops Features="S".
                            if (ListFeatures.Contains(features)) { menuParams.Add(mpm); }
                        }
                        else
                        {
                            menuParams.Add(mpm);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception leaves menuParams holding the items added so far at this level.
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 获取所有菜单
        /// </summary>
        /// <returns></returns>
        public List<MenuParamModel> GetAllMenus()
        {
            List<MenuParamModel> menuParams = new List<MenuParamModel>();
            try
            {
                if (File.Exists(xmlFilePathMenu))
                {
                    XDocument xdoc = XDocument.Load(xmlFilePathMenu);
                    if (xdoc != null)
                    {
                        XElement root = xdoc.Root;
                        // Unlike GetMenus, no element is dropped; a missing IsValid only leaves
                        // the model's IsValid at its default.
                        GetAllXElement(root, menuParams);
                        menuParams = menuParams.OrderBy(b => b.Sort).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
            return menuParams;
        }
        /// <summary>
        /// Same mapping as GetXElement without the IsValid and feature filters: every child element
        /// at every depth becomes a model, and each level is sorted by Sort.
        /// </summary>
        private void GetAllXElement(XElement root, List<MenuParamModel> menuParams)
        {
            try
            {
                foreach (XElement el in root.Elements())
                {
                    MenuParamModel mpm = new MenuParamModel();
                    mpm.menuParamModels = new List<MenuParamModel>();
                    if (el.Attribute("MenuNo") != null)
                    { mpm.MenuNo = el.Attribute("MenuNo").Value; }
                    if (el.Attribute("RoleNo") != null)
                    { mpm.RoleNo = el.Attribute("RoleNo").Value; }
                    if (el.Attribute("MenuText") != null)
                    {
                        mpm.MenuText = el.Attribute("MenuText").Value;
                    }
                    if (el.Attribute("WordCode") != null)
                    {
                        mpm.WordCode = el.Attribute("WordCode").Value;
                    }
                    int iSort;
                    if (el.Attribute("Sort") != null
                        && int.TryParse(el.Attribute("Sort").Value, out iSort))
                    {
                        mpm.Sort = iSort;
                    }
                    if (el.Attribute("IsValid") != null)
                    {
                        mpm.IsValid = el.Attribute("IsValid").Value;
                    }
                    int iType;
                    if (el.Attribute("Type") != null
                        && int.TryParse(el.Attribute("Type").Value, out iType)
                        && Enum.IsDefined(typeof(MenuType), iType))
                    {
                        mpm.Type = (MenuType)iType;
                    }
                    if (el.Attribute("MenuPath") != null)
                    {
                        mpm.MenuPath = el.Attribute("MenuPath").Value;
                    }
                    mpm.IsDisplay = "0";
                    mpm.IsEnable = "0";
                    if (el.Elements().Count() > 0)
                    {
                        GetAllXElement(el, mpm.menuParamModels);
                        mpm.menuParamModels = mpm.menuParamModels.OrderBy(b => b.Sort).ToList();
                    }
                    menuParams.Add(mpm);
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 获取菜单权限（读menaAuth.xml）
        /// </summary>
        /// <returns></returns>
        public List<MenuAuthModel> GetMenuRoles(string xmlType)
        {
            List<MenuAuthModel> menuRoles = new List<MenuAuthModel>();
            try
            {
                // "1" selects menu.xml; any other value, null included, selects menuAuth.xml.
                string fullMenuPath = xmlType == "1" ? xmlFilePathMenu : xmlFilePathMenuAuth;
                if (File.Exists(fullMenuPath))
                {
                    XDocument xdoc = XDocument.Load(fullMenuPath);
                    if (xdoc != null)
                    {
                        XElement root = xdoc.Root;
                        // The resulting tree keeps file order, because role models are not sorted.
                        GetRoleXElement(root, menuRoles, xmlType);
                    }
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
            return menuRoles;
        }

        private void GetRoleXElement(XElement root, IList<MenuAuthModel> menuAuths, string xmlType)
        {
            try
            {
                foreach (XElement el in root.Elements())
                {
                    MenuAuthModel mam = new MenuAuthModel();
                    mam.menuAuthModels = new List<MenuAuthModel>();
                    if (el.Attribute("Name") != null) { mam.Name = el.Attribute("Name").Value; }
                    if (el.Attribute("Type") != null) { mam.Type = el.Attribute("Type").Value; }
                    if (el.Attribute("RoleNo") != null) { mam.RoleNo = el.Attribute("RoleNo").Value; }
                    if (el.Attribute("MenuNo") != null) { mam.MenuNo = el.Attribute("MenuNo").Value; }
                    // For menu.xml both flags are forced to "1", so every menu shows as displayed
                    // and enabled. For menuAuth.xml they are copied from the attributes and stay
                    // at the model defaults when an attribute is absent.
                    if (xmlType == "1")
                    {
                        mam.IsDisplay = "1"; mam.IsEnable = "1";
                    }
                    else
                    {
                        if (el.Attribute("IsDisplay") != null) { mam.IsDisplay = el.Attribute("IsDisplay").Value; }
                        if (el.Attribute("IsEnable") != null) { mam.IsEnable = el.Attribute("IsEnable").Value; }
                    }
                    // Every child element is read, with no IsValid or feature check.
                    if (el.Elements().Count() > 0)
                    {
                        GetRoleXElement(el, mam.menuAuthModels, xmlType);
                    }
                    menuAuths.Add(mam);
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
        }

        #region [登录获取菜单权限]

        /// <summary>
        /// 获取登录权限菜单
        /// </summary>
        /// <param name="dtMenuRole"></param>
        /// <returns></returns>
        public List<MenuParamModel> GetLoginAuthMenuList(DataTable dtMenuRole)
        {
            //登录时人员的菜单权限
            List<MenuParamModel> menuParams = new List<MenuParamModel>();
            try
            {
                GetMenus();
                // A row is a root when ParentAuthNo is DBNull or empty. Each root gets its subtree
                // from GetLoginAuthList, roots appear in table order, and rows whose ParentAuthNo
                // chain never reaches a root are left out.
                foreach (DataRow row in dtMenuRole.Rows)
                {
                    //父菜单
                    if (row["ParentAuthNo"] == DBNull.Value || string.IsNullOrEmpty(row["ParentAuthNo"].ToString()))
                    {
                        MenuParamModel menuP = SetMenuModel(row);
                        GetLoginAuthList(dtMenuRole, row["AuthNo"].ToString(), ref menuP);
                        menuParams.Add(menuP);
                    }
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
            return menuParams;
        }

        /// <summary>
        /// Maps one role row to a model: AuthNo goes to MenuNo, AuthType to Type, plus the flags
        /// and RoleNo. DBNull columns leave the model defaults, and if a conversion throws, the
        /// partly filled model is still returned.
        /// </summary>
        private MenuParamModel SetMenuModel(DataRow row)
        {
            //登录时人员的菜单权限
            MenuParamModel menuP = new MenuParamModel();
            try
            {
                menuP.MenuNo = row["AuthNo"].ToString();
                if (row["AuthType"] != DBNull.Value) { menuP.Type = (MenuType)Convert.ToInt32(row["AuthType"]); }
                if (row["IsDisplay"] != DBNull.Value) { menuP.IsDisplay = row["IsDisplay"].ToString(); }
                if (row["IsEnable"] != DBNull.Value) { menuP.IsEnable = row["IsEnable"].ToString(); }
                if (row["RoleNo"] != DBNull.Value) menuP.RoleNo = row["RoleNo"].ToString();
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
            return menuP;
        }

        /// <summary>
        /// Scans the whole table once per node to find rows whose ParentAuthNo equals parentAuthNo
        /// case-insensitively, so the work grows with rows times nodes.
        /// </summary>
        private void GetLoginAuthList(DataTable dtMenuRole, string parentAuthNo, ref MenuParamModel menuP)
        {
            //登录时人员的菜单权限
            try
            {
                foreach (DataRow row in dtMenuRole.Rows)
                {
                    if (row["ParentAuthNo"] != DBNull.Value && row["ParentAuthNo"].ToString().ToLower() == parentAuthNo.ToLower())
                    {
                        MenuParamModel mpm = SetMenuModel(row);
                        // The recursion is depth first, so each child's subtree is complete before
                        // the child is added.
                        GetLoginAuthList(dtMenuRole, row["AuthNo"].ToString(), ref mpm);
                        // The child list is created at the first child, and only if it is still
                        // null, so a leaf keeps whatever child list the model has by default.
                        if (menuP.menuParamModels == null) menuP.menuParamModels = new List<MenuParamModel>();
                        menuP.menuParamModels.Add(mpm);
                    }
                }
            }
            catch (Exception ex)
            {
                FilesOperation.Log.GetIns().WriteErrorLog(ex);
            }
        }

        #endregion
    }
}
