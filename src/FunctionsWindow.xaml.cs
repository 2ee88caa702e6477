/*
 * Edits how the timer counts: count-down, count-up or stopwatch mode, plus auto restart and
 * extended time. The fields hold working copies loaded from AppContext.conf on Initialized, and
 * nothing is written to conf until confirm, so the cancel paths only close the dialog. Auto
 * restart and extended time exclude each other, and for pro users stopwatch mode disables both
 * through RefreshScreen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;



namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for FunctionsWindow.xaml
    /// </summary>
    public partial class FunctionsWindow : Window
    {
        public bool auto_restart;
        public bool show_extended_time;
        /// <summary>
        /// LoadProperties uses this as an index into count down, count up and stopwatch, in that
        /// order.
        /// </summary>
        public int count_type;

        public static FunctionsWindow current;

        public FunctionsWindow()
        {
            InitializeComponent();
            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            AppContext.conf.auto_restart = auto_restart;
            AppContext.conf.show_extended_time = show_extended_time;
            AppContext.conf.count_type = count_type;
            // DesignWindow allows double digits only in count-down mode, so every other mode turns
            // it on here.
            if(AppContext.conf.count_type != AppConfiguration.count_type_count_down) AppContext.conf.double_digits = true;
            AppContext.conf.SaveToFileAsync("");
            // The timer is stopped on every confirm, whether or not anything changed.
            MainWindow.current.TimerStop();
            AppContext.CloseChild(this);
            MainWindow.current.CloseSettingsWindow(); 
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadProperties();
        }

        private void LoadProperties()
        {
            auto_restart = AppContext.conf.auto_restart;
            show_extended_time = AppContext.conf.show_extended_time;
            count_type = AppContext.conf.count_type;

            option_count_down.Checked = false;
            option_count_up.Checked = false;
            option_stopwatch.Checked = false;
            List<PickOption> options = new List<PickOption>() { option_count_down, option_count_up, option_stopwatch };
            // A value outside 0 to 2 leaves all three mode options unchecked.
            if(count_type > -1 && count_type < 3)
            {
                options[count_type].Checked = true;
            }
            option_auto_restart.Checked = auto_restart;
            option_extended_time.Checked = show_extended_time;

            // option_count_down is never locked here; only modes 1 and 2 and the two restart options
            // are unlocked for pro users.
            if (AppContext.IsPro)
            {
                // option_count_down is left out because it is never locked.
                List<PickOption> pick_options = new List<PickOption> { option_count_up, option_stopwatch, option_auto_restart, option_extended_time };
                foreach (var item in pick_options)
                {
                    item.IsPro = false;
                    item.EnabledX = true;
                }
            }
            // Setting Checked raises no ValueChanged, so count mode 2 locks the restart options here.
            RefreshScreen();
        }

        private void RefreshScreen()
        {
            // For non-pro users the lock state is left alone, since those options stay locked
            // anyway.
            if(AppContext.IsPro)
            {
                if(count_type == AppConfiguration.count_type_count_stopwatch)
                {
                    option_auto_restart.EnabledX = false;
                    option_extended_time.EnabledX = false;
                } else
                {
                    option_auto_restart.EnabledX = true;
                    option_extended_time.EnabledX = true;
                }
            }
        }

        private void option_count_down_ValueChanged(object sender, EventArgs e)
        {
            if (option_count_down.Checked)
            {
                option_count_up.Checked = false;
                option_stopwatch.Checked = false;
            }
            // count_type is set even when the box is being unchecked, so unchecking a mode still
            // selects it.
            count_type = AppConfiguration.count_type_count_down;
            RefreshScreen();
        }

        private void option_count_up_ValueChanged(object sender, EventArgs e)
        {
            if (option_count_up.Checked)
            {
                option_count_down.Checked = false;
                option_stopwatch.Checked = false;
            }
            count_type = AppConfiguration.count_type_count_up;
            RefreshScreen();
        }

        private void option_stopwatch_ValueChanged(object sender, EventArgs e)
        {
            if (option_stopwatch.Checked)
            {
                option_count_up.Checked = false;
                option_count_down.Checked = false;
            }
            // Stopwatch mode takes the restart options out of use through RefreshScreen.
            count_type = AppConfiguration.count_type_count_stopwatch;
            RefreshScreen();
        }

        /// <summary>
        /// Checking auto restart clears extended time in both the control and the field; unchecking
        /// it leaves extended time as it is.
        /// </summary>
        private void option_auto_restart_ValueChanged(object sender, EventArgs e)
        {
            auto_restart = option_auto_restart.Checked;
            if(auto_restart)
            {
                option_extended_time.Checked = false;
                show_extended_time = false;
            }
        }

        /// <summary>
        /// Any change here clears auto_restart, even when option_extended_time is being
        /// unchecked.
        /// </summary>
        private void option_extended_time_ValueChanged(object sender, EventArgs e)
        {
            show_extended_time = option_extended_time.Checked;
            if (auto_restart)
            {
                option_auto_restart.Checked = false;
                auto_restart = false;
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        /// <summary>
        /// Losing focus closes the dialog, discarding the unsaved field values. Focus then goes
        /// back to the settings window if the pointer is over it; otherwise the settings window is
        /// closed too.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }
            AppContext.CloseChild(this);
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                {
                    SettingsWindow.current.Activate();
                }
                else
                {
                    MainWindow.current.CloseSettingsWindow();
                }
            }
        }
    }
}
