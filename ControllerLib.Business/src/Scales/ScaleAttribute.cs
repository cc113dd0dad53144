/*
 * Holds the state of one scale as properties that notify subscribers through
 * INotifyPropertyChanged, so a bound view or other listener learns when a reading or control flag
 * changes. The bool and double properties compare the incoming value with their backing field and
 * return early on equality, so repeated writes of the same reading raise nothing. The string
 * properties skip that check and notify on every assignment. Derived classes such as
 * RubberScaleAttribute call the protected OnPropertyChanged to publish their own fields the same
 * way. Handlers run synchronously inside the setter, before it returns.
 */
using ControllerLib.Business.Enum;
using System;
using System.ComponentModel;

namespace ControllerLib.Business.Scales
{
    public class ScaleAttribute : INotifyPropertyChanged,IDisposable
    {
        public delegate void ValueChangeEventArgs(string propertyName, object Value);
        public event ValueChangeEventArgs ValueChange;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes this instance as sender, and the null-conditional call does nothing when no
        /// handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ScaleType is a plain auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        public ScaleTypeEnum ScaleType { get; set; }

        /// <summary>
        /// PORL is the only bool here whose field starts true, so on a new object writing true
        /// raises nothing and the first event comes from writing false.
        /// </summary>
        public bool PORL
        {
            get => _PORL;
            set
            {
                if (_PORL == value) return;
                _PORL = value;
                OnPropertyChanged(nameof(PORL));
            }
        }
        public bool IsMiddleScale
        {
            get => _IsMiddleScale;
            set
            {
                if (_IsMiddleScale == value) return;
                _IsMiddleScale = value;
                OnPropertyChanged(nameof(IsMiddleScale));
            }
        }
        public bool BlankingWay 
        {
            get => _BlankingWay;
            set
            {
                if (_BlankingWay == value) return;
                _BlankingWay = value;
                OnPropertyChanged(nameof(BlankingWay));
            }
        }
        public bool SamePipeline 
        {
            get => _SamePipeline;
            set
            {
                if (_SamePipeline == value) return;
                _SamePipeline = value;
                OnPropertyChanged(nameof(SamePipeline));
            }
        }
        public double SetValue 
        {
            get => _SetValue;
            set
            {
                // Doubles are compared exactly with ==, so 10.0 followed by 10.000001 counts as a
                // change and notifies. NaN never equals itself, so assigning NaN raises the event
                // on every write.
                if (_SetValue == value) return;
                _SetValue = value;
                OnPropertyChanged(nameof(SetValue));
            }
        }
        public double TotalMeteringValue 
        {
            get => _TotalMeteringValue;
            set
            {
                if (_TotalMeteringValue == value) return;
                _TotalMeteringValue = value;
                OnPropertyChanged(nameof(TotalMeteringValue));
            }
        }
        public double ScaleValue 
        {
            get => _ScaleValue;
            set
            {
                if (_ScaleValue == value) return;
                _ScaleValue = value;
                OnPropertyChanged(nameof(ScaleValue));
            }
        }
        public double MiddleScaleValue
        {
            get => _MiddleScaleValue;
            set
            {
                if (_MiddleScaleValue == value) return;
                _MiddleScaleValue = value;
                OnPropertyChanged(nameof(MiddleScaleValue));
            }
        }
        public double MiddleScaleZero
        {
            get => _MiddleScaleZero;
            set
            {
                if (_MiddleScaleZero == value) return;
                _MiddleScaleZero = value;
                OnPropertyChanged(nameof(MiddleScaleZero));
            }
        }      
        public bool Discharge 
        {
            get => _Discharge;
            set
            {
                if (_Discharge == value) return;
                _Discharge = value;
                OnPropertyChanged(nameof(Discharge));
            }
        }
        public bool MiddleDischarge
        {
            get => _MiddleDischarge;
            set
            {
                if (_MiddleDischarge == value) return;
                _MiddleDischarge = value;
                OnPropertyChanged(nameof(MiddleDischarge));
            }
        }
        public bool FanRun 
        {
            get => _FanRun;
            set
            {
                if (_FanRun == value) return;
                _FanRun = value;
                OnPropertyChanged(nameof(FanRun));
            }
        }
        public bool DischargeValve 
        {
            get => _DischargeValve;
            set
            {
                if (_DischargeValve == value) return;
                _DischargeValve = value;
                OnPropertyChanged(nameof(DischargeValve));
            }
        }
        public bool MiddleDischargeValve
        {
            get => _MiddleDischargeValve;
            set
            {
                if (_MiddleDischargeValve == value) return;
                _MiddleDischargeValve = value;
                OnPropertyChanged(nameof(MiddleDischargeValve));
            }
        }
        /// <summary>
        /// With no equality check, assigning the same tank number again still raises
        /// PropertyChanged, and null is accepted in place of the empty default.
        /// </summary>
        public string TankNo
        {
            get => _TankNo;
            set
            {
                _TankNo = value;
                OnPropertyChanged(nameof(TankNo));
            }
        }
        /// <summary>
        /// MaterialNo and MaterialName follow the same rule as TankNo: every set notifies, whether
        /// or not the text changed.
        /// </summary>
        public string MaterialNo
        {
            get => _MaterialNo;
            set
            {
                _MaterialNo = value;
                OnPropertyChanged(nameof(MaterialNo));
            }
        }
        public string  MaterialName
        {
            get => _MaterialName;
            set
            {
                _MaterialName = value;
                OnPropertyChanged(nameof(MaterialName));
            }
        }


        /// <summary>
        /// The doubles start at 0 and the strings start empty rather than null, so readers can use
        /// them before any assignment unless a caller later stores null.
        /// </summary>
        private bool _PORL = true;
        private bool _IsMiddleScale = false;
        private bool _BlankingWay = false;
        private bool _SamePipeline = false;
        private double _SetValue = 0;
        private double _TotalMeteringValue = 0;
        private double _ScaleValue = 0;
        private double _MiddleScaleValue = 0;
        private double _MiddleScaleZero = 0;
        private bool _Discharge = false;
        private bool _MiddleDischarge = false;
        private bool _FanRun = false;
        private bool _DischargeValve = false;
        private bool _MiddleDischargeValve = false;
        private string _TankNo = "";
        private string _MaterialNo = "";
        private string _MaterialName = "";

        public void Dispose()
        {
        }
    }
}
