/*
 * Models one node of the menu tree, where children hang off menuParamModels and Type tells menus
 * from permission entries. The validity, display and enable flags are held as strings, not
 * booleans.
 */
using System.Collections.Generic;

namespace ComponentParts
{
    /// <summary>
    /// 菜单树节点
    /// </summary>
    public class MenuParamModel
    {
        public string MenuNo { get; set; }
        public string RoleNo { get; set; }
        public string MenuText { get; set; }
        public string WordCode { get; set; }
        public string MenuPath { get; set; }
        public string IsValid { get; set; }
        public string IsDisplay { get; set; }
        public string IsEnable { get; set; }
        public int Sort { get; set; }
        public MenuType Type { get; set; }
        /// <summary>
        /// Child nodes; a leaf may have an empty list or null, and nothing here creates the list.
        /// </summary>
        public List<MenuParamModel> menuParamModels { get; set; }
    }
}
