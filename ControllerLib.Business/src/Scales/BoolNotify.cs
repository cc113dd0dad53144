/*
 * A single bool that notifies bound views when it changes.
 */
using System.ComponentModel;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 界面显示的开关量
    /// </summary>
    public class BoolNotify : INotifyPropertyChanged
    {
        private bool _Value;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Value
        {
            get { return _Value; }
            set
            {
                // Setting the same value raises no PropertyChanged.
                if (_Value == value) return;
                _Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
