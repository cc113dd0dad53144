/*
 * Turns a Visibility into a star length for a Grid row or column, with the parameter naming which
 * one is sized. "M" gives one star unless the value is Collapsed. "Gb1" and "Gb3" give 0.5 star
 * when Collapsed, 0.8 when Hidden and zero when Visible. "Gb2" gives 2, 1.4 and 2 for the same
 * three values. Convert is an explicit interface implementation, so it is reachable only through
 * IValueConverter, which is how WPF bindings call it. Other parameters, a null value or any
 * exception give zero star.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：可见性到网格长度
    /// 输入：可见性
    /// 输出：网格长度
    /// </summary>
    public class VisibilityConvertGridLength : IValueConverter
    {
        /// <summary>
        /// 由源类型转换为目标类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    if (value == null) return new GridLength(0, GridUnitType.Star);
                    // A value that is not a boxed Visibility, such as a bool, fails this unboxing
                    // cast and yields zero star through the catch.
                    Visibility ccObjVisibility = (Visibility)value;
                    switch (parameter.ToString())
                    {
                        case ("M"):
                            switch (ccObjVisibility)
                            {
                                case Visibility.Visible:
                                case Visibility.Hidden:
                                    return new GridLength(1, GridUnitType.Star);
                                default:
                                    return new GridLength(0, GridUnitType.Star);
                            }
                        // Suppose three columns with Gb1, Gb2 and Gb3 share one value. Collapsed
                        // sizes them 0.5:2:0.5, giving the middle 2/3 of the width. Hidden gives
                        // 0.8:1.4:0.8, leaving the middle about 47%. Visible gives 0:2:0, so the
                        // middle takes all of it.
                        case ("Gb1")://第一列
                        case ("Gb3")://第三列
                            switch (ccObjVisibility)
                            {
                                case Visibility.Collapsed:
                                    return new GridLength(0.5, GridUnitType.Star);
                                case Visibility.Hidden:
                                    return new GridLength(0.8, GridUnitType.Star);
                                case Visibility.Visible:
                                    return new GridLength(0, GridUnitType.Star);
                                default:
                                    return new GridLength(0, GridUnitType.Star);
                            }
                        case ("Gb2")://第二列
                            switch (ccObjVisibility)
                            {
                                case Visibility.Collapsed:
                                    return new GridLength(2, GridUnitType.Star);
                                case Visibility.Hidden:
                                    return new GridLength(1.4, GridUnitType.Star);
                                case Visibility.Visible:
                                    return new GridLength(2, GridUnitType.Star);
                                default:
                                    return new GridLength(0, GridUnitType.Star);
                            }
                    }
                    // Reached only for parameters other than M, Gb1, Gb2 and Gb3, since every
                    // named case returns inside its inner switch.
                    return new GridLength(0, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(0, GridUnitType.Star);
                }
            }
            catch
            {
                return new GridLength(0, GridUnitType.Star);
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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; nothing is written back to the source.
            return null;
        }
    }
}
