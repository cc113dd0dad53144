// Device stand-in for the fingerprint reader's ActiveX control. There is no COM and no sensor here (Mono's
// AxHost cannot create a handle), so this is a plain WinForms control with the members and events the callers use.
// The stand-in is the sensor: a finger press is fed to it by calling Press(template, quality) (tests), or, while
// the program runs, by writing a text file at the path named by the environment variable FINGER_PRESS_FILE
// (line 1: the finger's template, line 2, optional: quality, 0 = good); the control checks for the file every
// half second while the engine runs, reads it, deletes it and presses.
// A template is the text of the finger's identity (e.g. "finger-A"); its binary form is its UTF-8 bytes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace AxZKFPEngXControl
{
    public class IZKFPEngXEvents_OnImageReceivedEvent { }

    public class IZKFPEngXEvents_OnFeatureInfoEvent
    {
        public int aQuality;
        public IZKFPEngXEvents_OnFeatureInfoEvent(int aQuality) { this.aQuality = aQuality; }
    }

    public class IZKFPEngXEvents_OnEnrollEvent
    {
        public bool actionResult;
        public IZKFPEngXEvents_OnEnrollEvent(bool actionResult) { this.actionResult = actionResult; }
    }

    public delegate void IZKFPEngXEvents_OnImageReceivedEventHandler(object sender, IZKFPEngXEvents_OnImageReceivedEvent e);
    public delegate void IZKFPEngXEvents_OnFeatureInfoEventHandler(object sender, IZKFPEngXEvents_OnFeatureInfoEvent e);
    public delegate void IZKFPEngXEvents_OnEnrollEventHandler(object sender, IZKFPEngXEvents_OnEnrollEvent e);

    public class AxZKFPEngX : Control, ISupportInitialize
    {
        readonly Dictionary<int, Dictionary<int, string>> caches = new Dictionary<int, Dictionary<int, string>>();
        readonly List<string> presses = new List<string>();
        readonly Timer pressFileTimer = new Timer { Interval = 500 };
        string template = "";
        bool running;
        int lastHandle;

        public event IZKFPEngXEvents_OnImageReceivedEventHandler OnImageReceived;
        public event IZKFPEngXEvents_OnFeatureInfoEventHandler OnFeatureInfo;
        public event IZKFPEngXEvents_OnEnrollEventHandler OnEnroll;

        public AxHost.State OcxState { get; set; }
        public int FakeFunOn { get; set; }
        public string FPEngineVersion { get; set; }
        public int LowestQuality { get; set; }
        public int LastQuality { get; private set; }
        public int EnrollCount { get; set; } = 3;
        public int EnrollIndex { get; private set; }
        public bool IsRegister { get; private set; }
        public int ImageWidth => 280;
        public int ImageHeight => 360;

        public AxZKFPEngX()
        {
            string path = Environment.GetEnvironmentVariable("FINGER_PRESS_FILE");
            if (string.IsNullOrEmpty(path)) return;
            pressFileTimer.Tick += (s, e) =>
            {
                if (!running || !File.Exists(path)) return;
                string[] lines = File.ReadAllText(path).Split('\n');
                File.Delete(path);
                Press(lines[0].Trim(), lines.Length > 1 && lines[1].Trim() != "" ? int.Parse(lines[1]) : 0);
            };
            pressFileTimer.Start();
        }

        // One finger press: an image, its feature quality (0 = good), and, while enrolling, a counted press;
        // after EnrollCount good presses the enrolment ends, true if all presses were the same finger.
        public void Press(string fingerTemplate, int quality)
        {
            if (InvokeRequired) { Invoke(new Action<string, int>(Press), fingerTemplate, quality); return; }
            if (!running) return;
            LastQuality = quality;
            OnImageReceived?.Invoke(this, new IZKFPEngXEvents_OnImageReceivedEvent());
            if (IsRegister && quality == 0) { presses.Add(fingerTemplate); EnrollIndex--; }
            OnFeatureInfo?.Invoke(this, new IZKFPEngXEvents_OnFeatureInfoEvent(quality));
            if (!IsRegister || EnrollIndex > 1) return;
            IsRegister = false;
            bool same = presses.All(t => t == presses[0]);
            template = same ? presses[0] : "";
            OnEnroll?.Invoke(this, new IZKFPEngXEvents_OnEnrollEvent(same));
        }

        // An ActiveX control is used on the thread that created it.
        public int InitEngine() { if (InvokeRequired) throw new InvalidOperationException("cross-thread call"); running = true; return 0; }
        public void EndEngine() { running = false; IsRegister = false; caches.Clear(); }

        // EnrollIndex - 1 is the number of presses still needed.
        public void BeginEnroll() { presses.Clear(); template = ""; EnrollIndex = EnrollCount + 1; IsRegister = true; }
        public void CancelEnroll() { IsRegister = false; }

        public string GetTemplateAsStringEx(string version) { return template; }
        public object DecodeTemplate1(string fingerTemplate) { return Encoding.UTF8.GetBytes(fingerTemplate); }

        // No image exists, and on 64-bit Mono the int hdc is a cut-down pointer that must not be used.
        public void PrintImageAt(int hdc, int x, int y, int width, int height) { }

        public int CreateFPCacheDB() { caches[++lastHandle] = new Dictionary<int, string>(); return lastHandle; }
        public void FreeFPCacheDB(int handle) { caches.Remove(handle); }

        public int AddRegTemplateToFPCacheDB(int handle, int fpid, object fingerTemplate)
        {
            return AddRegTemplateStrToFPCacheDB(handle, fpid, Encoding.UTF8.GetString((byte[])fingerTemplate));
        }

        public int AddRegTemplateStrToFPCacheDB(int handle, int fpid, string fingerTemplate)
        {
            caches[handle][fpid] = fingerTemplate;
            return 1;
        }

        public int RemoveRegTemplateFromFPCacheDB(int handle, int fpid) { return caches[handle].Remove(fpid) ? 1 : 0; }

        // 1:N search: the FPID of a stored template equal to the given one, else -1.
        public int IdentificationInFPCacheDB(int handle, object fingerTemplate, ref int score, ref int processedNumber)
        {
            string t = Encoding.UTF8.GetString((byte[])fingerTemplate);
            processedNumber = caches[handle].Count;
            foreach (var entry in caches[handle])
                if (entry.Value == t) return entry.Key;
            return -1;
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing) pressFileTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
