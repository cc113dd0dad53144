/*
 * Built by frm_UserAUser, which sets UserNo and UserName to the same name, IsValid to 1 or 0, and
 * Password to an MD5 hash or empty.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 用户
    /// </summary>
    public class UserModel
    {
        public string UserNo { get; set; }
        public string UserName { get; set; }
        public string UserNickName { get; set; }
        public string Notes { get; set; }
        public string UserGroupNo { get; set; }
        public string Password { get; set; }
        public string CardNo { get; set; }
        public string FaceNo { get; set; }
        public int IsValid { get; set; }
    }
}
