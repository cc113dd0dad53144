/*
 * Input for B_Login.AddUserFinger; FingerTemplate holds the template as a string.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 用户指纹
    /// </summary>
    public class UserFingerModel
    {
        public string UserNo { get; set; }
        public string FingerTemplate { get; set; }
        public string Notes { get; set; }
    }
}
