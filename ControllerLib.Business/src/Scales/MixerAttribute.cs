/*
 * Holds a mixer's run-state flags (running, ready, paused, automatic mode and PLC error) and
 * reports each change through INotifyPropertyChanged so bound views refresh. Each setter stores
 * the new value and raises PropertyChanged with its own property name.
 */
using System.ComponentModel;

namespace ControllerLib.Business.Scales
{
    public class MixerAttribute : INotifyPropertyChanged, System.IDisposable
    {
        #region 实现INotifyPropertyChanged接口
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The name passed must match the
        /// property name exactly, or bindings to that property will not refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region 运行状态

        private bool _Running = false;
        public bool Running
        {
            get { return _Running; }
            // Unlike the other flags, Running raises PropertyChanged on every assignment, even
            // when the value is unchanged, so assigning the same value still makes bound views
            // re-read it.
            set
            {
                if (_Running != value)
                {
                    _Running = value;

                    
                }
  
                OnPropertyChanged("Running");
            }
        }

        private bool _Ready = false;
        public bool Ready
        {
            get { return _Ready; }
            set
            {
                if (_Ready != value)
                {
                    _Ready = value;
                    OnPropertyChanged("Ready");
                }
            }
        }

        private bool _Pause = false;
        public bool Pause
        {
            get { return _Pause; }
            set
            {
                if (_Pause != value)
                {
                    _Pause = value;
                    OnPropertyChanged("Pause");
                }
            }
        }

        private bool _Auto = false;
        public bool Auto
        {
            get { return _Auto; }
            set
            {
                if (_Auto != value)
                {
                    _Auto = value;
                    OnPropertyChanged("Auto");
                }
            }
        }

        /// <summary>
        /// Starts as true, so the PLC is reported in error until something assigns false.
        /// </summary>
        private bool _PLCError = true;
        public bool PLCError
        {
            get { return _PLCError; }
            set
            {
                if (_PLCError != value)
                {
                    _PLCError = value;
                    OnPropertyChanged("PLCError");
                }
            }
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
