/*
 * Converts a bound boolean into a Grid row or column length, with the converter parameter string
 * choosing the rule. With "ccWoBatchI", true gives an Auto length. With "ccWoBatchB", true gives
 * one star. A false value under either name leaves the switch and gets a zero-pixel length. A
 * blank parameter, an unknown name, a null value or any exception gives zero star, which collapses
 * the row or column. ConvertBack throws, so a binding that writes back must not use this
 * converter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：布尔值到网格长度
    /// 输入：布尔值
    /// 输出：网格长度
    /// </summary>
    public class BoolConvertGridLength : IValueConverter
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
                    if (value == null) return new GridLength(0, GridUnitType.Star);
                    // The value must be a boxed bool. Anything else makes this unboxing cast
                    // throw, and the catch below returns zero star.
                    bool ccRun = (bool)value;
                    switch (parameter.ToString())
                    {
                        case "ccWoBatchI":
                            if (ccRun)//整料状态
                            {
                                return new GridLength(0, GridUnitType.Auto);
                            }
                            break;
                        case "ccWoBatchB":
                            if (ccRun)//桶料状态
                            {
                                return new GridLength(1, GridUnitType.Star);
                            }
                            break;
                        default:
                            return new GridLength(0, GridUnitType.Star);//0
                    }
                    // Reached only when a known parameter got false. The result is zero pixels,
                    // not the zero star returned by the fallback paths.
                    return new GridLength(0, GridUnitType.Pixel);
                }
                else
                {
                    return new GridLength(0, GridUnitType.Star);//0
                }
            }
            catch
            {
                return new GridLength(0, GridUnitType.Star);//0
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
