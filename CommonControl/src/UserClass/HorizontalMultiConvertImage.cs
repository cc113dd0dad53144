/*
 * Picks one of five bitmaps using the HorizontalAlignment at [0] and a parameter string of
 * "center", "left" or "right", matched lower-case and case-sensitively. Left with "center" gives
 * [3] and Left with "left" gives [2]. Center with "center" gives [1], and Center with "left" or
 * "right" gives [2]. Right with "center" gives [4] and Right with "right" gives [2]. Every other
 * pair, Stretch included, gives [5]. Fewer than six values, a null array or a null parameter gives
 * null, as does a value of the wrong type at any position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：水平对齐方式到位图
    /// 输入（0）：水平对齐方式
    /// 输入（1~5）：位图
    /// 输出：位图
    /// </summary>
    public class HorizontalMultiConvertImage : IMultiValueConverter
    {

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // No values, fewer than six values or no parameter: no image.
                if (values == null || values.Count() < 6 || parameter == null) return null;
                // All six positions are cast before the switch, so an unused position must still
                // hold a BitmapSource or null. An unset binding value fails the cast, and the
                // whole conversion returns null.
                HorizontalAlignment ccMyHorizontalAlignment = (HorizontalAlignment)values[0];
                BitmapSource imgCenter = (BitmapSource)values[1];
                BitmapSource imgRight = (BitmapSource)values[2];
                BitmapSource imgLeft = (BitmapSource)values[3];
                BitmapSource imgStretch = (BitmapSource)values[4];
                BitmapSource imgOther = (BitmapSource)values[5];
                switch (ccMyHorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        switch (parameter.ToString())
                        {
                            case ("center"):
                                return imgLeft;
                            case ("left"):
                                return imgRight;
                            default:
                                return imgOther;
                        }
                    // For example, a Center-aligned element with parameter "right" receives [2],
                    // the same bitmap as Left with "left".
                    case HorizontalAlignment.Center:
                        switch (parameter.ToString())
                        {
                            case ("center"):
                                return imgCenter;
                            case ("left"):
                            case ("right"):
                                return imgRight;
                            default:
                                return imgOther;
                        }
                    case HorizontalAlignment.Right:
                        switch (parameter.ToString())
                        {
                            case ("center"):
                                return imgStretch;
                            case ("right"):
                                return imgRight;
                            default:
                                return imgOther;
                        }
                    // Stretch ignores the parameter and always gives the fallback [5].
                    case HorizontalAlignment.Stretch:
                        return imgOther;
                    default:
                        return imgOther;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// 回转
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
