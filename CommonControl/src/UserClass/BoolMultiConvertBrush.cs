/*
 * Chooses a brush for a MultiBinding from bound flags and brushes, with the parameter string
 * naming how the values array is laid out. Each case reads its flags and brushes at fixed indexes,
 * so the order of the bindings in XAML must match the positions used here. An absent or blank
 * parameter, fewer than two values, or an unknown name gives null. Any exception also gives null,
 * whether from a wrong type at a position, an index past the end, or WPF's unset value from an
 * unresolved binding, which cannot be cast to bool.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace CommonControl.UserClass
{
    /// <summary>
    /// 转换器：两参数到画笔
    /// 输入：布尔类型、布尔类型、画笔类型、画笔类型
    /// 输出：画笔
    /// </summary>
    public class BoolMultiConvertBrush : IMultiValueConverter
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
                    // Only two values are required at this point, yet the cases read up to index 4
                    // or 12. An index past the end throws, and the catch turns it into null.
                    if (values.Count() > 1)
                    {
                        switch (parameter.ToString())
                        {
                            // Expects five values in this order: [0] line-0 flag, [1] line-1 flag,
                            // [2] line-0 brush, [3] current-tank brush and [4] current-tank flag.
                            // All five are cast before any test, so [4] must be a bool even when
                            // it goes unused. When [1] is true, only the current tank gets [3] and
                            // every other tank gets null. Otherwise [0] decides between [2] and
                            // null. For example, [0]=true with [1]=false gives brLine0 whatever
                            // [4] holds.
                            case "ccTank":
                                {
                                    //料筒线颜色：0 线1，1线2，  true黄，false->蓝
                                    //料筒选择颜色：true 线1，false 线2
                                    bool bLine0 = (bool)values[0];
                                    bool bLine1 = (bool)values[1];
                                    Brush brLine0 = (Brush)values[2];
                                    Brush brCurrent = (Brush)values[3];
                                    bool bCurrentTank = (bool)values[4];
                                    if (bLine1)
                                    {
                                        //当前工作线
                                        if (bCurrentTank)
                                        {
                                            //当前工作料筒
                                            return brCurrent;
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                    }
                                    else
                                    {
                                        if (bLine0)
                                        {
                                            return brLine0;
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                    }
                                }
                            // Expects [0] and [1] as line flags, [2] as the valve flag, and [3]
                            // and [4] as brushes. The valve flag chooses which line flag decides
                            // the result: [1] when [2] is true, [0] when it is false. The chosen
                            // flag picks [3] when true and [4] when false. For example, [2]=false
                            // with [0]=false gives brLine2 even if [1] is true.
                            case "ccScaleValve":
                                {
                                    //流量阀状态：0.1 蓝线，0.2 橙线
                                    //资源1：蓝线，资源2，橙线
                                    bool bLineN = (bool)values[0];
                                    bool bLine1 = (bool)values[1];
                                    bool bValve = (bool)values[2];
                                    Brush brLine1 = (Brush)values[3];
                                    Brush brLine2 = (Brush)values[4];
                                    if (bValve)
                                    {
                                        //线1
                                        if (bLine1)
                                        {
                                            return brLine1;
                                        }
                                        else
                                        {
                                            return brLine2;
                                        }
                                    }
                                    else
                                    {
                                        if (bLineN)
                                        {
                                            return brLine1;
                                        }
                                        else
                                        {
                                            return brLine2;
                                        }
                                    }
                                }
                            // Needs three values: [0] picks [1] when true and [2] when false. Only
                            // the brush on the branch taken is cast, so the other position may
                            // hold any type, and a null brush passes through as null.
                            case "ccScale":
                                {
                                    //合并盘线颜色：1线2，白  true 白，false->绿
                                    //料筒选择颜色：true 绿，false 白
                                    if ((bool)values[0])
                                    {
                                        return (System.Windows.Media.Brush)values[1];
                                    }
                                    else
                                    {
                                        return (System.Windows.Media.Brush)values[2];
                                    }
                                }
                            // Same three-position selection as ccScale, with its own parameter
                            // name so a binding can supply different brushes.
                            case "ccWoBatchBatch":
                                {
                                    //合并料筒线颜色：1线2
                                    //料筒选择颜色：
                                    if ((bool)values[0])
                                    {
                                        //当前工作料筒
                                        return (System.Windows.Media.Brush)values[1];
                                    }
                                    else
                                    {
                                        return (System.Windows.Media.Brush)values[2];
                                    }
                                }
                            // Expects thirteen values. Positions [0]–[6] are the flags auto,
                            // ready, running, pause, alarm, emergency stop and manual. Positions
                            // [7]–[12] are the brushes auto, ready, running, pause, error and
                            // manual. Every position is cast before any test, so each must hold
                            // the right type. With no flag set, the auto brush is returned as
                            // well, so [7] also colours the idle state.
                            case "ccSRunBackground":
                                {
                                    //运行状态转换 自动 准备 运行 暂停 报警  急停 手动
                                    bool ccAuto = (bool)values[0];
                                    bool ccReady = (bool)values[1];
                                    bool ccRunning = (bool)values[2];
                                    bool ccPause = (bool)values[3];
                                    bool ccAlarm = (bool)values[4];
                                    bool ccESTSTOP = (bool)values[5];
                                    bool ccManual = (bool)values[6];

                                    //画笔顺序 自动 准备 运行 暂停 报警 手动
                                    Brush brAuto = (Brush)values[7];
                                    Brush brReady = (Brush)values[8];
                                    Brush brRunning = (Brush)values[9];
                                    Brush brPause = (Brush)values[10];
                                    Brush brError = (Brush)values[11];
                                    Brush brManual = (Brush)values[12];

                                    // Priority order is alarm or stop, then manual, pause,
                                    // running, ready and auto. For example, running and pause both
                                    // true gives the pause brush, and manual with running gives
                                    // the manual brush. Only alarm and stop outrank manual.
                                    if (ccAlarm || ccESTSTOP)
                                    {
                                        //报警、急停 ->红色
                                        return brError;
                                    }
                                    else if (ccManual)
                                    {
                                        //手动
                                        return brManual;
                                    }
                                    else if (ccPause)
                                    {
                                        //暂停->橙色
                                        return brPause;
                                    }
                                    else if (ccRunning)
                                    {
                                        //运行->蓝色
                                        return brRunning;
                                    }
                                    else if (ccReady)
                                    {
                                        //准备->黄色
                                        return brReady;
                                    }
                                    else if (ccAuto)
                                    {
                                        //自动->绿色
                                        return brAuto;
                                    }
                                    else
                                    {
                                        //创建/退出
                                        return brAuto;
                                    }
                                }
                            // Same thirteen-value layout and the same priority code as
                            // ccSRunBackground. The separate parameter name lets a text binding
                            // pass its own six brushes while following the same state choice.
                            case "ccSRunForeground":
                                {
                                    //字体颜色
                                    //运行状态转换 自动 准备 运行 暂停 报警  急停 手动
                                    bool ccAuto = (bool)values[0];
                                    bool ccReady = (bool)values[1];
                                    bool ccRunning = (bool)values[2];
                                    bool ccPause = (bool)values[3];
                                    bool ccAlarm = (bool)values[4];
                                    bool ccESTSTOP = (bool)values[5];
                                    bool ccManual = (bool)values[6];
                                    //画笔顺序 自动 准备 运行 暂停 报警 手动
                                    Brush brAuto = (Brush)values[7];
                                    Brush brReady = (Brush)values[8];
                                    Brush brRunning = (Brush)values[9];
                                    Brush brPause = (Brush)values[10];
                                    Brush brError = (Brush)values[11];
                                    Brush brManual = (Brush)values[12];
                                    if (ccAlarm || ccESTSTOP)
                                    {
                                        //报警、急停 ->红色
                                        return brError;
                                    }
                                    else if (ccManual)
                                    {
                                        //手动
                                        return brManual;
                                    }
                                    else if (ccPause)
                                    {
                                        //暂停->橙色
                                        return brPause;
                                    }
                                    else if (ccRunning)
                                    {
                                        //运行->蓝色
                                        return brRunning;
                                    }
                                    else if (ccReady)
                                    {
                                        //准备->黄色
                                        return brReady;
                                    }
                                    else if (ccAuto)
                                    {
                                        //自动->绿色
                                        return brAuto;
                                    }
                                    else
                                    {
                                        //创建/退出
                                        return brAuto;
                                    }
                                }
                            // Unknown parameter names give null, so the target property receives
                            // no brush from this binding.
                            default:
                                return null;
                        }
                    }
                    else
                    {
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
        /// 回转
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; nothing is produced for the sources.
            return null;
        }
    }
}
