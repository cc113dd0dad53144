/*
 * Keeps the live list of active alarms for the UI, keyed by source, group and code. Alarm signal
 * changes add or remove entries, and each added entry gets text looked up in the language table
 * chosen by the system setting "Language". Adding, removing and retranslating all lock the
 * collection itself, so they can run from different threads without interleaving. ChangeLanguage
 * rebuilds the text of every current entry after the language setting changes.
 */
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 当前报警列表（界面）
    /// </summary>
    public class AlarmNotify
    {
        public class AlarmMessage
        {
            /// <summary>
            /// 来源：1000 中心，100 设备 PLC，10 密炼机
            /// </summary>
            public int Source { get; set; }
            public string AlarmGroup { get; set; }
            public string AlarmCode { get; set; }
            public DateTime AlarmTime { get; set; }
            public string AlarmText { get; set; }
        }

        /// <summary>
        /// Alarm texts by language number, then by alarm code.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, string>> alarmLanguage;
        private readonly Dictionary<string, string> systemConfig;

        public AsyncObservableCollection<AlarmMessage> Alarms { get; } = new AsyncObservableCollection<AlarmMessage>();

        public AlarmNotify(Dictionary<int, Dictionary<string, string>> alarmLanguage, Dictionary<string, string> systemConfig)
        {
            this.alarmLanguage = alarmLanguage;
            this.systemConfig = systemConfig;
        }

        /// <summary>
        /// 报警产生时加入列表，消失时移出
        /// </summary>
        public void AlarmChange(int source, Item item)
        {
            lock (Alarms)
            {
                // An alarm is identified by source, the item's Name as group, and its LanguageCode
                // as code, so the same code from two sources gives two entries.
                AlarmMessage alarm = Alarms.FirstOrDefault(a => a.Source == source && a.AlarmGroup == item.Name && a.AlarmCode == item.LanguageCode);
                // Only a bool value of true raises the alarm; false, null or any non-bool value
                // counts as cleared.
                if (item.Value is bool && (bool)item.Value)
                {
                    // Repeated true signals are ignored, so AlarmTime keeps the time of the first
                    // rise.
                    if (alarm == null)
                    {
                        Alarms.Add(new AlarmMessage() { Source = source, AlarmGroup = item.Name, AlarmCode = item.LanguageCode, AlarmTime = DateTime.Now, AlarmText = GetText(item.LanguageCode) });
                    }
                }
                else if (alarm != null)
                {
                    Alarms.Remove(alarm);
                }
            }
        }

        /// <summary>
        /// 按系统配置 Language 重新生成报警文字
        /// </summary>
        public void ChangeLanguage()
        {
            lock (Alarms)
            {
                foreach (AlarmMessage alarm in Alarms.ToList())
                {
                    alarm.AlarmText = GetText(alarm.AlarmCode);
                    // Puts the same object back at its own index as a replace, which lets the
                    // collection report the change of text.
                    Alarms[Alarms.IndexOf(alarm)] = alarm;
                }
            }
        }

        private string GetText(string code)
        {
            int language;
            Dictionary<string, string> texts;
            // Falls back to the raw code if any step fails; for example Language "2" with
            // alarmLanguage[2]["E01"] present gives that text, while a non-numeric Language
            // returns "E01" itself.
            if (code != null && systemConfig != null && systemConfig.ContainsKey("Language") && int.TryParse(systemConfig["Language"], out language)
                && alarmLanguage != null && alarmLanguage.TryGetValue(language, out texts) && texts.ContainsKey(code))
            {
                return texts[code];
            }
            return code;
        }
    }
}
