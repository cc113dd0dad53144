/*
 * Simple top-most dialog built in code: the message as large text, red when isAlarm is true, above
 * an OK button that closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ControllerLib.MsgBox
{
    /// <summary>
    /// 操作员提示框（报警时红色文字）
    /// </summary>
    public class WMsgBox : Window
    {
        public WMsgBox(string title, string message) : this(title, message, false)
        {
        }

        public WMsgBox(string title, string message, bool isAlarm)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            // IsDefault lets the Enter key press OK.
            Button ok = new Button() { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Close();
            StackPanel panel = new StackPanel() { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock() { Text = message, FontSize = 18, Margin = new Thickness(10), Foreground = isAlarm ? Brushes.Red : Brushes.Black });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
