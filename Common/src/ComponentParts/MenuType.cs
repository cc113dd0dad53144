namespace ComponentParts
{
    /// <summary>
    /// 菜单类型：小于100为菜单，大于等于100为权限（与 menu.xml 的 Type、权限表的 AuthType 一致）
    /// </summary>
    public enum MenuType
    {
        Root = 0,
        Menu = 1,
        SubMenu = 2,
        SubsystemMenu = 3,
        Role = 100,
        Button = 101
    }
}
