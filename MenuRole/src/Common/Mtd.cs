/*
 * Process-wide static settings for the plugin: the directory of the assembly that holds Mtd, a
 * flag for the open fingerprint registration window, and enrollment defaults of 3 presses and
 * quality 50.
 */
using System.IO;

namespace MenuRole.Common
{
    public static class Mtd
    {
        /// <summary>
        /// 插件程序集所在目录（末尾不带 \）
        /// </summary>
        public static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(typeof(Mtd).Assembly.Location); }
        }

        /// <summary>
        /// 指纹登记窗口处于活动状态
        /// </summary>
        public static bool IsFingerRegister { get; set; }

        /// <summary>
        /// 登记指纹需要按压的次数
        /// </summary>
        public static int EnrollCount { get; set; } = 3;

        /// <summary>
        /// 指纹图像最低质量
        /// </summary>
        public static int LowestQuality { get; set; } = 50;
    }
}
