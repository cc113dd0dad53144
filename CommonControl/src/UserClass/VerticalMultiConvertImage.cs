/*
 * Picks one of five bitmaps using the VerticalAlignment at [0] and a parameter string of "Center",
 * "Top" or "Bottom", capitalised unlike the horizontal converter's names. Top with "Center" gives
 * [3] and Top with "Bottom" gives [4]. Center with "Center" gives [2], and Center with "Top" or
 * "Bottom" gives [4]. Bottom with "Center" gives [1] and Bottom with "Top" gives [4]. Every other
 * pair gives [5]. A null array, fewer than six values or a null parameter gives null, as does any
 * failed cast.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：垂直对齐方式到位图
    /// 输入（0）：垂直对齐方式
    /// 输入（1~5）：位图
    /// 输出：位图
    /// </summary>
    public class VerticalMultiConvertImage : IMultiValueConverter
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
                // Every position is cast before the switch, so each must hold a BitmapSource or
                // null, even one this alignment never returns.
                VerticalAlignment ccMyVerticalAlignment = (VerticalAlignment)values[0];
                BitmapSource imgTop = (BitmapSource)values[1];
                BitmapSource imgCenter = (BitmapSource)values[2];
                BitmapSource imgBottom = (BitmapSource)values[3];
                BitmapSource imgStretch = (BitmapSource)values[4];
                BitmapSource imgOther = (BitmapSource)values[5];
                switch (ccMyVerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        // The parameter is matched case-sensitively as "Center", "Top" or
                        // "Bottom".
                        switch (parameter.ToString())
                        {
                            // For example, a Top-aligned element with parameter "Center" gets [3],
                            // while parameter "Top" falls to the default [5].
                            case ("Center"):
                                return imgBottom;
                            case ("Bottom"):
                                return imgStretch;
                            default:
                                return imgOther;
                        }
                    case VerticalAlignment.Center:
                        switch (parameter.ToString())
                        {
                            case ("Center"):
                                return imgCenter;
                            case ("Top"):
                            case ("Bottom"):
                                return imgStretch;
                            default:
                                return imgOther;
                        }
                    case VerticalAlignment.Bottom:
                        switch (parameter.ToString())
                        {
                            case ("Center"):
                                // Mirrors the Top case: "Center" gives [1] and "Top" gives [4],
                                // while "Bottom" falls to [5].
                                return imgTop;
                            case ("Top"):
                                return imgStretch;
                            default:
                                return imgOther;
                        }
                    case VerticalAlignment.Stretch:
                        // Stretch alignment always gives the fallback image, whatever the
                        // parameter given.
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
