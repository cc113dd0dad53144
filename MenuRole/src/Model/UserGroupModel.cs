/*
 * Passed to B_Login.AddGroup and UpdateGroup; IsValid is an integer, unlike the string flags of
 * the permission models.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 用户组（角色）
    /// </summary>
    public class UserGroupModel
    {
        public string GroupNo { get; set; }
        public string GroupName { get; set; }
        public string GroupNameText { get; set; }
        public string Notes { get; set; }
        public int IsValid { get; set; }
    }
}
