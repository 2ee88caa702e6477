/*
 * Option row that works as a radio button or a checkbox, depending on TypeCheckbox, and publishes
 * the computed visibility, opacity and pro-badge values that its XAML bindings read. Each setter
 * stores its field and then raises PropertyChanged for every computed property that depends on it,
 * so the bound view updates. Clicks and taps toggle Checked on release and then raise
 * ValueChanged. When the option is disabled, a click in the free edition only counts toward a
 * double-click that opens the upgrade prompt.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for PickOption.xaml
    /// </summary>
    public partial class PickOption : UserControl, INotifyPropertyChanged
    {
        public PickOption()
        {
            InitializeComponent();
        }

        string option_text = "Sample Text X";
        bool is_pro = false;
        bool is_checked = false;
        bool is_checkbox = false;

        bool enabledX = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so changes made before any
        /// binding exists are dropped without error.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public bool EnabledX
        {
            get { return enabledX; }
            set
            {
                // Opacity2 is computed from this field, so it must be notified here or bound
                // opacity would stay stale.
                enabledX = value;
                NotifyPropertyChanged("enabledX");
                NotifyPropertyChanged("Opacity2");
                NotifyPropertyChanged("Opacity");
            }
        }

        public string OptionText
        {
            set
            {
                option_text = value;
                NotifyPropertyChanged("OptionText");
            }
            get { return option_text; }
        }

        public bool TypeCheckbox
        {
            set
            {
                // All four visibility properties read is_checkbox, so each one is re-notified.
                is_checkbox = value;
                NotifyPropertyChanged("CircleVisible");
                NotifyPropertyChanged("SquareVisible");
                NotifyPropertyChanged("RadioVisibility");
                NotifyPropertyChanged("CheckboxVisibility");
            }
            get { return is_checkbox; }
        }

        public Visibility CircleVisible
        {
            get
            {
                // Radio dot: shown only for a checked option in radio mode.
                if (!is_checked || is_checkbox)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility SquareVisible
        {
            get
            {
                // Checkbox tick: shown only for a checked option in checkbox mode.
                if (!is_checked || !is_checkbox)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility RadioVisibility
        {
            get
            {
                if (is_checkbox)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility CheckboxVisibility
        {
            get
            {
                if (!is_checkbox)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting this in code raises no ValueChanged; only the mouse and touch handlers raise it.
        /// </summary>
        public bool Checked
        {
            set
            {
                is_checked = value;
                NotifyPropertyChanged("CircleVisible");
                NotifyPropertyChanged("SquareVisible");
                NotifyPropertyChanged("RadioVisibility");
                NotifyPropertyChanged("CheckboxVisibility");
            }
            get { return is_checked; }
        }

        /// <summary>
        /// Half-transparent while disabled, fully opaque otherwise.
        /// </summary>
        public double Opacity2
        {
            get
            {
                if (!enabledX)
                    return 0.5;
                return 1.0;
            }
        }

        public bool IsPro
        {
            set
            {
                is_pro = value;
                NotifyPropertyChanged("IsProFeature");
            }
            get { return is_pro; }
        }

        public Visibility IsProFeature
        {
            get
            {
                if (!is_pro)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Timestamp of the last blocked click, read by MouseUp to detect a second click within
        /// three seconds.
        /// </summary>
        double last_clicked = 0;
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled so it does not route further; the toggle itself happens
            // on release.
            e.Handled = true;
        }

        private void TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            var now = MainWindow.Timestamp();
            // Example: a blocked click at t=100 stores 100, and a second at t=101.5 gives a
            // difference of 1.5, which is under 3, so the prompt opens and the stored time is
            // reset to 0.
            if (!EnabledX && !AppContext.IsPro)
            {
                if (now - last_clicked < 3) // < 3 seconds since last attempt
                {
                    last_clicked = 0;
                    // Set before opening the prompt so the Deactivated handler of the open child
                    // window skips its self-close once.
                    AppContext.ignore_deactivate = true;
                    AppContext.ShowGoProWindow("Option not available with FREE timer.", "Please upgrade to unlock.", AppContext.UpgradeLink, "Upgrade");
                    return;
                }
                last_clicked = now;
                return;
            }

            // In radio mode a checked option stays checked, so clicking it again changes nothing
            // and raises no event.
            if (!TypeCheckbox && Checked)
                return;
            Checked = !Checked;

            if (ValueChanged != null)
                ValueChanged(this, null);
        }

        /// <summary>
        /// Unlike MouseUp, a disabled option ignores taps entirely and shows no upgrade prompt.
        /// </summary>
        private void TouchUp(object sender, TouchEventArgs e)
        {
            if (!EnabledX)
                return;

            if (!TypeCheckbox && Checked)
                return;
            Checked = !Checked;

            if (ValueChanged != null)
                ValueChanged(this, null);
        }
    }
}
