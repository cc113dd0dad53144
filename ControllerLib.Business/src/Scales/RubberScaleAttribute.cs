/*
 * Keeps the live state of a rubber scale as bindable properties, adding its own fields to the
 * shared scale state inherited from ScaleAttribute. Each of the six bool flags compares the new
 * value with its backing field and calls the base OnPropertyChanged only on a real transition, so
 * writing the same sensor reading twice raises one event, not two. The remaining auto-properties
 * hold plain values and raise no notification, so a bound view will not refresh when they are
 * assigned.
 */
using System.Collections.Generic;

namespace ControllerLib.Business.Scales
{
    public class RubberScaleAttribute : ScaleAttribute
    {
        /// <summary>
        /// The setters of Auto and Manual don't touch each other, so both flags can be true or
        /// false at the same time.
        /// </summary>
        public bool Auto
        {
            get => _Auto;
            set
            {
                if (_Auto == value) return;
                _Auto = value;
                OnPropertyChanged(nameof(Auto));
            }
        }
        public bool Manual 
        {
            get => _Manual;
            set 
            {
                if (_Manual == value) return;
                _Manual = value;
                OnPropertyChanged(nameof(Manual));
            }
        }
        public bool ScaleSensor
        {
            get => _ScaleSensor;
            set
            {
                if (_ScaleSensor == value) return;
                _ScaleSensor = value;
                OnPropertyChanged(nameof(ScaleSensor));
            }
        }
        public bool ConveyorSensor 
        {
            get => _ConveyorSensor;
            set
            {
                if (_ConveyorSensor == value) return;
                _ConveyorSensor = value;
                OnPropertyChanged(nameof(ConveyorSensor));
            }
        }
        public bool ScaleRun 
        {
            get => _ScaleRun;
            set
            {
                if (_ScaleRun == value) return;
                _ScaleRun = value;
                OnPropertyChanged(nameof(ScaleRun));
            }
        }
        public bool ConveyorRun 
        {
            get => _ConveyorRun;
            set
            {
                if (_ConveyorRun == value) return;
                _ConveyorRun = value;
                OnPropertyChanged(nameof(ConveyorRun));
            }
        }
        /// <summary>
        /// From here down the properties are auto-implemented and never call OnPropertyChanged.
        /// </summary>
        public bool ScanRubberBarcode { get; set; } = false;
        public int RubberSNum { get; set; } = 1;
        public string ScanGeneralBarcode { get; set; } = "";
        /// <summary>
        /// RubberChecks has no initializer and stays null until a caller assigns a dictionary, so
        /// readers must check it before indexing.
        /// </summary>
        public Dictionary<string, string[]> RubberChecks { get; set; }
        public bool RemoteCall { get; set; }

        /// <summary>
        /// All flags start false, so a new instance reports everything off and only a first write
        /// of true raises an event.
        /// </summary>
        private bool _Auto = false;
        private bool _Manual = false;
        private bool _ScaleSensor = false;
        private bool _ConveyorSensor = false;
        private bool _ScaleRun = false;
        private bool _ConveyorRun = false;
    }
}
