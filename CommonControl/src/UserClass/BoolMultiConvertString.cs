/*
 * Chooses a display string from bound flags and strings, with the parameter string naming how the
 * values array is laid out. StateButton, ccWoBatch and ccWoBatchBT pick or join strings by one
 * flag. ccSRun applies the run-state priority also used by the brush converter. An absent or blank
 * parameter, fewer than three values, or an unknown name gives an empty string, while a failing
 * cast or out-of-range index gives null through the catch. ConvertBack yields null.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：转换器：两参数到字符串
    /// 输入：布尔类型、布尔类型、字符串、字符串
    /// 输出：字符串
    /// </summary>
    public class BoolMultiConvertString : IMultiValueConverter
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
                if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    // At least three values are required, yet ccWoBatchBT reads [3] and ccSRun
                    // reads up to [13]. A shorter array for those names throws, and the catch
                    // returns null.
                    if (values.Count() > 2)
                    {
                        switch (parameter.ToString())
                        {
                            // A string entry that is null passes through as null. A non-string at
                            // the chosen position throws, and the catch returns null.
                            case "StateButton":
                                {
                                    //真、假、真、假
                                    if ((bool)values[0])
                                    {
                                        return (string)values[1];
                                    }
                                    else
                                    {
                                        return (string)values[2];
                                    }
                                }
                            // The order is the reverse of StateButton: true returns [2] and false
                            // returns [1]. A binding that reuses StateButton's layout would show
                            // the other string.
                            case "ccWoBatch":
                                {
                                    //真、假、字符串(字体大小)
                                    if ((bool)values[0])
                                    {
                                        // 1# 4 153.78 4%  10kg/h
                                        return (string)values[2];
                                    }
                                    else
                                    {
                                        // DHA-----4#
                                        return (string)values[1];
                                    }
                                }
                            case "ccWoBatchBT":
                                {
                                    //真、字符串
                                    if ((bool)values[0])
                                    {
                                        // 桶号，容量，债务亏损
                                        return (string)values[1] + "/" + (string)values[2] + "/" + (string)values[3];
                                    }
                                    else
                                    {
                                        return (string)values[1];
                                    }
                                }
                            // Expects fourteen values. Positions [0]–[6] are the same seven flags
                            // as in the brush converter. Positions [7]–[13] are strings in the
                            // order auto, created or exit, ready, running, pause, error and
                            // manual. Unlike the brush version, the case with no flag set returns
                            // the separate string [8] rather than the auto one. For example, only
                            // auto true gives [7], and all flags false gives [8].
                            case "ccSRun":
                                {
                                    //运行状态转换 自动 准备 运行 暂停 报警  急停 手动
                                    bool ccAuto = (bool)values[0];
                                    bool ccReady = (bool)values[1];
                                    bool ccRunning = (bool)values[2];
                                    bool ccPause = (bool)values[3];
                                    bool ccAlarm = (bool)values[4];
                                    bool ccESTSTOP = (bool)values[5];
                                    bool ccManual = (bool)values[6];
                                    //字符串顺序 自动 创建/退出 准备 运行 暂停 报警 手动
                                    string sAuto = (string)values[7];
                                    string sCreated = (string)values[8];
                                    string sReady = (string)values[9];
                                    string sRunning = (string)values[10];
                                    string sPause = (string)values[11];
                                    string sError = (string)values[12];
                                    string sManual = (string)values[13];
                                    // Alarm or stop outrank manual, which outranks pause, running,
                                    // ready and auto. For example, manual and running both true
                                    // gives sManual.
                                    if (ccAlarm || ccESTSTOP)
                                    {
                                        //报警、急停 ->红色
                                        return sError;
                                    }
                                    else if (ccManual)
                                    {
                                        //手动
                                        return sManual;
                                    }
                                    else if (ccPause)
                                    {
                                        //暂停->橙色
                                        return sPause;
                                    }
                                    else if (ccRunning)
                                    {
                                        //运行->蓝色
                                        return sRunning;
                                    }
                                    else if (ccReady)
                                    {
                                        //准备->黄色
                                        return sReady;
                                    }
                                    else if (ccAuto)
                                    {
                                        //自动->绿色
                                        return sAuto;
                                    }
                                    else
                                    {
                                        //创建/退出->白色
                                        return sCreated;
                                    }
                                }
                            default:
                                // Unknown names give an empty string rather than null, so a text
                                // target shows nothing.
                                return "";
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                // Cast and index failures yield null here, in contrast to the empty string
                // returned by the checks above.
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
