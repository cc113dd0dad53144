/*
 * Appends timestamped text to per-day log files under the program's Log folder through a single
 * shared instance. Both error logs and run logs go through one private writer, which serializes
 * every append behind a static lock. It swallows all failures, so logging can never throw back
 * into the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// 日志：运行日志与错误日志写入程序目录下的 Log 文件夹，按日期分文件夹
    /// 线程安全，不抛异常（在 catch 中调用）
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Each value's name is used as a label inside log lines, and error logs also put it into
        /// the file name.
        /// </summary>
        public enum LogType
        {
            Application, Controler, Custom, CustomMachine, DEBUG, ERROR, Error, FATAL, Fatal,
            HisWeight, MachineStatus, PLCBusiness, Process, Runtime, System, TRACE, WARN, WriteOPC,
            计算数据, 计量设备报警, GUI_PROG, DMS_BC, ErrorDataML
        }

        private static readonly Log ins = new Log();
        /// <summary>
        /// A static lock, so appends from every thread and every Log instance are serialized.
        /// </summary>
        private static readonly object fileLock = new object();

        public static Log GetIns()
        {
            return ins;
        }

        /// <summary>
        /// 日志根目录
        /// </summary>
        private static readonly string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public void WriteErrorLog(Exception ex)
        {
            WriteErrorLog(ex, LogType.ERROR);
        }

        public void WriteErrorLog(Exception ex, LogType type)
        {
            // The file is named from the type, so ERROR goes to Error_ERROR.log; a null exception
            // writes only the type label.
            Write("Error_" + type, type + " " + (ex == null ? "" : ex.ToString()));
        }

        /// <summary>
        /// 运行日志：每条一行
        /// </summary>
        public void WriteReadmeLog(ArrayList lines, LogType type, string name)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // If lines is null, the exception is swallowed and an empty string is still
                // appended, which creates the day's file if it is missing.
                foreach (object line in lines.ToArray())
                {
                    sb.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + type + " " + line);
                }
            }
            catch (Exception)
            {
            }
            // Stamping is turned off because every line built above already carries its own
            // timestamp.
            Write(name, sb.ToString(), false);
        }

        private void Write(string name, string text, bool stamp = true)
        {
            try
            {
                lock (fileLock)
                {
                    // The folder is named yyyyMMdd from the current time, so writes after midnight
                    // go to a new folder.
                    string dir = Path.Combine(LogDirectory, DateTime.Now.ToString("yyyyMMdd"));
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, name + ".log"),
                        stamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine : text, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
