/*
 * Three string properties and no logic; nothing here checks that the form, control or code exists.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 窗体控件与单词编码的翻译映射
    /// </summary>
    public class WordLangMappingModel
    {
        public string FormName { get; set; }
        public string ControlName { get; set; }
        public string WordCode { get; set; }
    }
}
