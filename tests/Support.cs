/*
 * Shared test helpers, with one configuration and one database helper for all tests. They compose
 * plug-ins the way the startup program does, read fields by reflection and answer modal windows
 * automatically while an action runs. Parallelization is disabled because these statics and the
 * thread culture are shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// 测试辅助：程序的配置、数据库（测试命令启动的 SQL Server 替身）、按启动程序的方式组合插件、窗体的私有成员、模态窗口应答
    /// </summary>
    static class Support
    {
        public static readonly Dictionary<string, string> Config = Start.Program.ReadSystemConfig();
        public static readonly dbHelper.DB Db = new dbHelper.DB();

        public static Start.Plugins Compose(string userName, Dictionary<string, string> config = null)
        {
            return Start.Program.Compose(config ?? Config, Start.Program.ReadLanguages(), userName);
        }

        /// <summary>
        /// 按菜单号打开插件窗体（与主窗口相同）
        /// </summary>
        public static T Open<T>(Start.Plugins plugins, string menuNo) where T : Form
        {
            // Creates the form through the export registered for the menu number, shows it
            // modelessly and pumps pending messages once before returning.
            T form = (T)(Form)plugins.Form(menuNo).CreateExport().Value;
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(object target, string name)
        {
            // Walks up the base types because a non-public field declared in a base class is not
            // found on the derived type; the most derived match wins.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// 正在应答模态窗口的调用（嵌套时由最内层应答）
        /// </summary>
        private static readonly Stack<List<string>> modals = new Stack<List<string>>();

        /// <summary>
        /// 执行 action；其间出现的消息框记下文字并以 answer 关闭，其它模态窗口交给 dialog 处理
        /// </summary>
        public static List<string> Modal(Action action, DialogResult answer = DialogResult.OK, Action<Form> dialog = null)
        {
            List<string> messages = new List<string>();
            // Forms open before the call are pre-marked, and Add returns false for any form
            // already seen, so each new modal window is answered once.
            HashSet<Form> handled = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            Exception error = null;
            // This Windows Forms timer ticks on the UI thread only while messages are pumped, as
            // inside the modal loop that action enters.
            Timer timer = new Timer() { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only the innermost Modal call answers; an outer call's ticks return while a
                // nested call is running.
                if (modals.Peek() != messages) return;
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && handled.Add(f)).ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add(Get<string>(form, "msgbox_text"));
                        form.DialogResult = answer;
                    }
                    else if (dialog != null)
                    {
                        // 计时器处理期间不再触发，对话框里再弹出的消息框要在处理返回后应答
                        form.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                dialog(form);
                            }
                            catch (Exception ex)
                            {
                                // Keeps the last failure and closes the dialog so its modal loop
                                // ends and action can return.
                                error = ex;
                                form.Close();
                            }
                        }));
                    }
                }
            };
            modals.Push(messages);
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Runs even if action throws, so the timer stops and the stack stays balanced.
                timer.Dispose();
                modals.Pop();
            }
            // Rethrows the dialog failure with its original stack trace.
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return messages;
        }

        /// <summary>
        /// 等待条件成立（处理界面消息）
        /// </summary>
        public static bool Wait(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // The condition is tested before the deadline, so one that already holds returns
                // true even with zero seconds.
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            return Db.ExecuteScalar(sql, Parameters(nameValues));
        }

        public static int Execute(string sql, params object[] nameValues)
        {
            return Db.ExecuteNonQuery(sql, Parameters(nameValues));
        }

        private static System.Data.SqlClient.SqlParameter[] Parameters(object[] nameValues)
        {
            // Reads name, value pairs: ("@g", "G-R1", "@c", "R1") gives two parameters, and an odd
            // trailing element is ignored because the count is halved down.
            return Enumerable.Range(0, nameValues.Length / 2).Select(i => new System.Data.SqlClient.SqlParameter((string)nameValues[2 * i], nameValues[2 * i + 1])).ToArray();
        }
    }
}
