/*
 * Edits the Pomodoro configuration stored in AppContext.conf: options, eight task slots, break
 * durations and the number of tasks before a long break. On initialization LoadProperties fills
 * the controls and RefreshView locks options reserved for PRO when the app is not PRO. Confirm
 * writes the controls back with AppendProperties, saves, starts the Pomodoro run in MainWindow,
 * and closes this window and the settings window. The break and count text boxes accept only
 * digits and are normalized when they lose focus. The enabled task slots are always kept as a
 * contiguous run starting at task_0.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for PomodoroWindow.xaml
    /// </summary>
    public partial class PomodoroWindow : Window
    {
        public static PomodoroWindow current;

        /// <summary>
        /// Local one-shot flag, raised before showing the upgrade prompt or opening a link. The
        /// focus loss those cause then does not close this window. It is checked before the shared
        /// AppContext flag.
        /// </summary>
        private bool ignore_deactivate = false;
        public PomodoroWindow()
        {
            InitializeComponent();
            current = this;
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            AppendProperties();
            AppContext.conf.SaveToFileAsync();
            // The configuration is written and saved before RunPomodoro, so the run starts with
            // the edited values.
            MainWindow.current.RunPomodoro();
            AppContext.CloseChild(this);
            AppContext.CloseChild(SettingsWindow.current);
        }
        private void RefreshView()
        {
            // PRO users get both options unlocked and nothing else changes. Otherwise the options
            // are flagged PRO and disabled, lb_options is hidden, and option_long_break is
            // resized.
            if (AppContext.IsPro)
            {
                this.option_show_full_digits.IsPro = false;
                this.option_long_break.IsPro = false;
                return;
            }

            this.option_show_full_digits.IsPro = true;
            this.option_long_break.IsPro = true;
            this.option_show_full_digits.EnabledX = false;
            this.option_long_break.EnabledX = false;
            this.lb_options.Visibility = Visibility.Hidden;
            this.option_long_break.Width = 160;
        }

        private void LoadProperties() 
        {
            this.option_auto_progress.Checked = AppContext.conf.auto_progress;
            this.option_notification_sound.Checked = AppContext.conf.pm_notification_sound;
            this.option_show_full_digits.Checked = AppContext.conf.show_full_digits;
            this.option_short_break.Checked = AppContext.conf.short_break;
            this.option_long_break.Checked = AppContext.conf.long_break;
            // Assumes conf.tasks has at least eight entries, matching the eight task controls in
            // order.
            var lst_task = new List<TaskPomodoro>() { task_0, task_1, task_2, task_3, task_4, task_5, task_6, task_7 };
            for (int i = 0; i < 8; i++) 
            {
                PmTask to = AppContext.conf.tasks[i];
                var tb = lst_task[i];
                tb.TaskName = to.name;
                tb.Time = to.time;
                tb.TaskEnabled = to.enabled;
            }
            // Break times are stored in seconds and shown as two-digit minutes and seconds, for
            // example 330 shows as "05" and "30".
            this.input_sb_minutes.Text = (AppContext.conf.short_break_time / 60).ToString("D2");
            this.input_sb_seconds.Text = (AppContext.conf.short_break_time % 60).ToString("D2");

            this.input_lb_minutes.Text = (AppContext.conf.long_break_time / 60).ToString("D2");
            this.input_lb_seconds.Text = (AppContext.conf.long_break_time % 60).ToString("D2");
            this.input_pause_after_tasks.Text = AppContext.conf.long_break_after.ToString();
        }
        private void AppendProperties() 
        {
            AppContext.conf.auto_progress = this.option_auto_progress.Checked;
            AppContext.conf.pm_notification_sound = this.option_notification_sound.Checked;
            AppContext.conf.show_full_digits = this.option_show_full_digits.Checked;
            AppContext.conf.short_break = this.option_short_break.Checked;
            AppContext.conf.long_break = this.option_long_break.Checked;

            var lst_task = new List<TaskPomodoro>() { task_0, task_1, task_2, task_3, task_4, task_5, task_6, task_7 };
            for (int i = 0; i < 8; i++)
            {
                PmTask to = AppContext.conf.tasks[i];
                var tb = lst_task[i];
                to.name = tb.TaskName;
                to.time = tb.Time;
                to.enabled = tb.TaskEnabled;
            }
            // The minute and second boxes are joined as "MM:SS" for StringToTime, so an unparsable
            // or wrong-length pair becomes 1500 seconds.
            AppContext.conf.short_break_time = StringToTime(this.input_sb_minutes.Text + ":" + this.input_sb_seconds.Text);
            AppContext.conf.long_break_time = StringToTime(this.input_lb_minutes.Text + ":" + this.input_lb_seconds.Text);
            try
            {
                // Any text that does not parse, including an empty box, falls back to 4.
                AppContext.conf.long_break_after = Int32.Parse(this.input_pause_after_tasks.Text);
            }
            catch (Exception) 
            {
                AppContext.conf.long_break_after = 4;
            }
        }
        /// <summary>
        /// Parses exactly "MM:SS" into seconds, for example "05:30" gives 5*60+30 = 330. Any other
        /// length, a missing colon or non-numeric parts return 1500.
        /// </summary>
        private int StringToTime(string str) 
        {
            int default_return = 1500;
            if (str.Length != 5)
                return default_return;
            if (str.Substring(2, 1) != ":")
                return default_return;
            try 
            {
                int m, s;
                m = Int32.Parse(str.Substring(0, 2));
                s = Int32.Parse(str.Substring(3, 2));
                return m * 60 + s;
            }
            catch (Exception) { }

            return default_return;
        }
        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadProperties();
            RefreshView();
        }

        private void input_sb_minutes_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Rejects any typed text containing a non-digit, so only digits reach the numeric boxes.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex reg = new Regex("[^0-9]+");
            e.Handled = reg.IsMatch(e.Text);
        }

        /// <summary>
        /// Normalizes a numeric box on focus loss. The tasks-before-long-break box is clamped to
        /// 1–7, or set to 4 if unparsable. For a break box, both the minute and second boxes are
        /// re-read and rewritten.
        /// </summary>
        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            int max_length = tb.MaxLength;
            if (tb == input_pause_after_tasks)
            {
                int new_number = 4;
                try
                {
                    new_number = Int32.Parse(tb.Text);
                    if (new_number < 1)
                        new_number = 1;
                    if (new_number > 7)
                        new_number = 7;
                }
                catch (Exception) { }
                tb.Text = new_number.ToString("D1");
                return;
            }
            var tb_min = input_lb_minutes;
            var tb_sec = input_lb_seconds;
            // Default used when either box fails to parse: 1800 seconds for the long break, and
            // 300 for the short break.
            int time = 1800;
            if (tb == input_sb_minutes || tb == input_sb_seconds)
            {
                tb_min = input_sb_minutes;
                tb_sec = input_sb_seconds;
                time = 300;
            }
            
            int m = 0;
            int s = 0;
            try
            {
                m = Int32.Parse(tb_min.Text);
                s = Int32.Parse(tb_sec.Text);
                // Seconds above 59 carry into minutes, so "04" and "90" become 330 seconds and are
                // rewritten as "05" and "30".
                time = 60 * m + s;
            }
            catch (Exception) { }
            // Caps a break at one hour, so "75" and "00" become "60" and "00".
            if (time > 60 * 60)
                time = 60 * 60;
            m = time / 60;
            s = time % 60;
            // Pads to the focused box's MaxLength, so a MaxLength of 2 formats 5 as "05".
            tb_min.Text = m.ToString("D" + max_length.ToString());
            tb_sec.Text = s.ToString("D" + max_length.ToString());
        }

        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            // Queued on the dispatcher so the select-all runs after the focus event has finished,
            // rather than inside it.
            tb.Dispatcher.BeginInvoke(new Action(() => tb.SelectAll()));
        }

        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;
            // When the box is full and nothing is selected, one character after the caret is
            // selected, so the next typed digit replaces it rather than being refused by
            // MaxLength.
            if (tb.Text.Length == tb.MaxLength && tb.SelectedText == "")
                tb.SelectionLength = 1;
        }

        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;
            // After the second minute digit the caret is at 2, and focus jumps to the matching
            // seconds box.
            if (tb.SelectionStart == 2)
            {
                if (tb == input_lb_minutes)
                    input_lb_seconds.Focus();
                if (tb == input_sb_minutes)
                    input_sb_seconds.Focus();
            }
        }

        private void option_notification_sound_TouchDown(object sender, TouchEventArgs e)
        {
            
        }

        private void option_notification_sound_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                AppContext.CloseChild(this);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.CloseChild(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        /// <summary>
        /// Same close-on-focus-loss logic as in NotificationsWindow, with two one-shot flags
        /// checked in order. Unlike there, the settings window is closed whenever the pointer is
        /// not over it.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.ignore_deactivate)
            {
                this.ignore_deactivate = false;
                return;
            }
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }
            AppContext.CloseChild(this);
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                    SettingsWindow.current.Activate();
                else
                    MainWindow.current.CloseSettingsWindow();
            }
        }

        /// <summary>
        /// Non-PRO users cannot enable slots task_4 to task_7: the upgrade prompt is shown and the
        /// slot is turned back off. Enabling a slot enables every slot before it, for example
        /// enabling task_3 turns on task_0 to task_2. Disabling a slot disables every slot after
        /// it, for example disabling task_2 turns off task_3 to task_7.
        /// </summary>
        private void task_EnableChanged(object sender, EventArgs e)
        {
            var task = (TaskPomodoro)sender;
            if (!AppContext.IsPro) 
            {
                if (task == task_4 || task == task_5 || task == task_6 || task == task_7) 
                {
                    this.ignore_deactivate = true;
                    AppContext.ShowGoProWindow("You need PRO version for 4+ tasks.", "Please upgrade to unlock.", AppContext.UpgradeLink, "Upgrade");
                    task.TaskEnabled = false;
                    return;
                }
            }
            var list = new List<TaskPomodoro>() { task_0, task_1, task_2, task_3, task_4, task_5, task_6, task_7 };
            if (task.TaskEnabled)
            {
                // Stops at the changed slot. For task_7 the bound Count-1 ends the loop after
                // task_6, with the same result.
                for (int i = 0; i < list.Count-1; i++)
                {
                    var tb = list[i];
                    if (tb == task)
                        return;
                    tb.TaskEnabled = true;
                }
            }
            else
            {
                for (int i = list.IndexOf(task) + 1; i < list.Count; i++) 
                {
                    var tb = list[i];
                    tb.TaskEnabled = false;
                }
            }
            // Keeps at least one task enabled, so disabling task_0 leaves it on while every later
            // slot is turned off.
            if (task_0.TaskEnabled == false)
                task_0.TaskEnabled = true;
        }

        /// <summary>
        /// Raised by a task control when its time goes past the free limit. Non-PRO users only see
        /// the upgrade prompt.
        /// </summary>
        private void task_TimeOverflow(object sender, EventArgs e)
        {
            if (!AppContext.IsPro)
            {
                this.ignore_deactivate = true;
                AppContext.ShowGoProWindow("You need PRO version for 25+ minutes.", "Please upgrade to unlock.", AppContext.UpgradeLink, "Upgrade");
            }
        }

        /// <summary>
        /// Opens the Pomodoro help page and closes the settings window. The local flag keeps the
        /// focus loss from running the close logic a second time.
        /// </summary>
        private void TextBlock_TouchDown(object sender, TouchEventArgs e)
        {
            this.ignore_deactivate = true;
            AppContext.OpenLink("https://www.timer-vendor.example/pomodoro-timer");
            e.Handled = true;
            MainWindow.current.CloseSettingsWindow();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ignore_deactivate = true;
            AppContext.OpenLink("https://www.timer-vendor.example/pomodoro-timer");
            e.Handled = true;
            MainWindow.current.CloseSettingsWindow();
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).Opacity = 1;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).Opacity = 0.5;
        }

        /// <summary>
        /// Previews the selected timeout sound from the start when Pomodoro notifications are
        /// switched on.
        /// </summary>
        private void option_notification_sound_ValueChanged(object sender, EventArgs e)
        {
            PickOption sender_option = (PickOption)sender;
            if (sender_option.Checked)
            {
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Position = new TimeSpan(0);
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Play();
            }
        }
    }
}
