/*
 * Maps a boolean to an image resource, with an ImageTypeEnum passed as the converter parameter
 * choosing the pair of application resource keys. Each lookup goes through TryFindResource on the
 * current Application, so an absent key yields null instead of an exception. The Default and
 * ControlLevelShow kinds yield no image whatever the value, and Title ignores the value
 * altogether. A blank parameter, a null value, a parameter of another type or any failing cast
 * ends in null. ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：布尔值到图片资源
    /// 输入：布尔值
    /// 输出：位图
    /// </summary>
    public class BoolConvertImage : IValueConverter
    {
        /// <summary>
        /// 由源类型转换为目标类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    // The parameter must be a boxed ImageTypeEnum, or a boxed int, which the
                    // runtime also unboxes to an int-based enum. A string such as "AM" fails this
                    // cast, and the catch returns null.
                    ImageTypeEnum ccImageType = (ImageTypeEnum)parameter;
                    // Checked only after the parameter cast has succeeded. A null value with a
                    // valid kind gives no image.
                    if (value == null) return null;
                    // A value that is not a boxed bool throws here and is caught, giving null.
                    bool ccRun = (bool)value;
                    switch (ccImageType)
                    {
                        // These two kinds never produce an image, so a binding using them shows
                        // nothing for true or false.
                        case ImageTypeEnum.Default://默认
                            return null;
                        case ImageTypeEnum.BarrelType://桶类型
                            //true，活塞桶；false，螺杆桶
                            if (ccRun)
                            {
                                // TryFindResource searches the application's resources and returns
                                // null when the key is not found. A renamed or missing resource
                                // therefore blanks the image silently instead of failing the
                                // binding.
                                return System.Windows.Application.Current.TryFindResource("Helix");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("pulley");
                            }
                        case ImageTypeEnum.TankLock://料筒锁状态
                            //true，解锁；false，锁定
                            if (ccRun)
                            {
                                return System.Windows.Application.Current.TryFindResource("Unlock");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("_lock");
                            }
                        case ImageTypeEnum.WoBatchScaleAlarm://物料清单合并电子秤报警
                            if (ccRun)
                            {
                                return System.Windows.Application.Current.TryFindResource("MeterRed");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("Meter");
                            }
                        case ImageTypeEnum.ControlLevelShow://功能权限切换
                            return null;
                        case ImageTypeEnum.AM://自动手动状态切换
                            //true，"AUTO"；false，"MANUAL"
                            if (ccRun)
                            {
                                return System.Windows.Application.Current.TryFindResource("AUTO");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("MANUAL");
                            }
                        case ImageTypeEnum.FeedMode:
                            if (ccRun)
                            {
                                return System.Windows.Application.Current.TryFindResource("TankForManualMode");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("TankScrewForManualMode");
                            }
                        case ImageTypeEnum.Platform:
                            //true，平台升起；false，平台降落
                            if (ccRun)
                            {
                                return System.Windows.Application.Current.TryFindResource("PlatUp");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("PlatDown");
                            }
                        case ImageTypeEnum.Arrow:
                            //true，灰箭头；false，白箭头
                            if (ccRun)
                            {
                                return System.Windows.Application.Current.TryFindResource("Arrow9g");
                            }
                            else
                            {
                                return System.Windows.Application.Current.TryFindResource("Arrow9w");
                            }
                        case ImageTypeEnum.Title:
                            // Unlike the other cases, this result is cast to BitmapImage. A
                            // resource under this key of another type makes the cast throw, and
                            // the catch returns null.
                            return (BitmapImage)System.Windows.Application.Current.TryFindResource("TitleCHS");
                        default:
                            return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// 由目标类型向源类型转换(非必须实现)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
