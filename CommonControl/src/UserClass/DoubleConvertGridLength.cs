/*
 * Turns a double into a Grid length whose unit depends on the parameter. "ccTankRowLineWidth" and
 * "ccWoBatch" give that many pixels. "ccTankContent" and "ccWoBatchContent" give that many stars,
 * so 2.0 becomes 2*. Any other or blank parameter, a null value or any exception gives zero star.
 * ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：双精度值到网格长度
    /// 输入：双精度值
    /// 输出：网格长度
    /// </summary>
    public class DoubleConvertGridLength : IValueConverter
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
                    // The value must be a boxed double. A boxed int or a string fails this
                    // unboxing cast, and the catch returns zero star. A negative, NaN or infinite
                    // length makes the GridLength constructor throw, which ends the same way.
                    double ccLength = (double)value;
                    switch (parameter.ToString())
                    {
                        case "ccTankRowLineWidth":
                        case "ccWoBatch":
                            return new GridLength(ccLength, GridUnitType.Pixel);
                        case "ccTankContent":
                            return new GridLength(ccLength, GridUnitType.Star);
                        case "ccWoBatchContent":
                            return new GridLength(ccLength, GridUnitType.Star);
                        default:
                            return new GridLength(0, GridUnitType.Star);//0
                    }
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
