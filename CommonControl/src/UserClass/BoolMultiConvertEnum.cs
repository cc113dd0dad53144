/*
 * Combines six bound flags into one SRunEnum run state and raises ccRunStateChange with that state
 * each time WPF runs the conversion. Priority order is alarm or emergency stop, then pause,
 * running, ready and auto. Manual is only the case where none of these flags is set, since this
 * converter reads no manual flag. Fewer than two values, or any cast or index failure, returns
 * Error without raising the event.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 指挥台流程指示（运行状态）
    /// 输入：自动、准备、运行、暂停、报警、急停
    /// 输出：运行状态
    /// </summary>
    /// <remarks>
    /// 报警或急停 -> 报警
    /// 暂停 -> 暂停
    /// 运行 -> 运行
    /// 准备 -> 准备
    /// 自动 -> 自动
    /// 其它 -> 手动
    /// </remarks>
    public class BoolMultiConvertEnum : IMultiValueConverter
    {

        /// <summary>
        /// 运行状态改变事件
        /// </summary>
        public event RunStateChangeEventArgs ccRunStateChange;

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
                // Only two values are required here, but indexes up to 5 are read. A shorter array
                // throws at the first missing index, and the catch returns Error.
                if (values.Count() > 1)
                {
                    //输入
                    bool bAuto = (bool)values[0];
                    bool bReady = (bool)values[1];
                    bool bRunning = (bool)values[2];
                    bool bPause = (bool)values[3];
                    bool bAlarm = (bool)values[4];
                    bool bESTOP = (bool)values[5];
                    //输出
                    SRunEnum sResult = SRunEnum.Error;
                    //分析
                    if (bAlarm || bESTOP)
                    {
                        sResult = SRunEnum.Error;
                    }
                    else if (bPause)
                    {
                        sResult = SRunEnum.Pause;
                    }
                    else if (bRunning)
                    {
                        sResult = SRunEnum.Running;
                    }
                    else if (bReady)
                    {
                        sResult = SRunEnum.Ready;
                    }
                    else if (bAuto)
                    {
                        sResult = SRunEnum.Auto;
                    }
                    else
                    {
                        sResult = SRunEnum.Manual;
                    }
                    //触发运行状态改变控制
                    if (ccRunStateChange != null)
                    {
                        ccRunStateChange(sResult);
                    }
                    //反馈结果
                    return sResult;
                }
                else
                {
                    return SRunEnum.Error;
                }
            }
            catch (Exception)
            {
                return SRunEnum.Error;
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

        /// <summary>
        /// 运行状态改变委托
        /// </summary>
        public delegate void RunStateChangeEventArgs(SRunEnum sRun);
    }
}
