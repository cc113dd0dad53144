/*
 * A templated WPF control whose template may contain a Button named PATH_Start. Clicking that
 * button raises the plain Start event first and then the bubbling MyEvent routed event. Command
 * and CommandParameter are dependency properties, so they can be bound in XAML. The static
 * constructor sets the default style key to this type, so WPF looks up the style keyed by
 * cStation's type.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ControllerLib.Business.Scales
{
    [TemplatePart(Name = "PATH_Start", Type = typeof(System.Windows.Controls.Button))]
    public class cStation : Control
    {
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;
        public static readonly RoutedEvent MyEventRoutedEvent;

        /// <summary>
        /// Registers the dependency properties and the routed event once per type, before any
        /// instance exists. Overriding DefaultStyleKey makes WPF use the style keyed by cStation
        /// instead of the base Control style.
        /// </summary>
        static cStation()
        {
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(cStation), new PropertyMetadata(null));
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(Object), typeof(cStation), new PropertyMetadata(null));
            MyEventRoutedEvent = EventManager.RegisterRoutedEvent("MyEvent", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(cStation));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(cStation), new FrameworkPropertyMetadata(typeof(cStation)));
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }

        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// This is a plain CLR property, not a dependency property, so it cannot be the target of a
        /// data binding.
        /// </summary>
        public IInputElement CommandTarget { get; set; }

        public event RoutedEventHandler MyEvent
        {
            add { AddHandler(MyEventRoutedEvent, value); }
            remove { RemoveHandler(MyEventRoutedEvent, value); }
        }

        protected void OnMyEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(MyEventRoutedEvent, this);
            RaiseEvent(args);
        }

        public delegate void ActionEventArgs();
        public event ActionEventArgs Start;

        /// <summary>
        /// Runs each time a template is applied. The click handler is attached only when the
        /// template has an element named PATH_Start. If that element is not a Button, the failed
        /// cast is caught, so the template still loads without a working start button.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            try
            {
                B_Start = (Button)this.GetTemplateChild("PATH_Start");
                if (B_Start != null)
                {
                    B_Start.Click += new RoutedEventHandler(B_Start_Click);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Start is raised before MyEvent, so direct subscribers see the click before routed
        /// handlers up the element tree.
        /// </summary>
        private void B_Start_Click(object sender, RoutedEventArgs e)
        {
            Start?.Invoke();
            OnMyEvent();
        }

        private Button B_Start;
    }
}
