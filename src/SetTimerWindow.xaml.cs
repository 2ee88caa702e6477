/*
 * Lets the user pick a timer length as six digits, two each for hours, minutes and seconds, kept
 * in time_to_set as total seconds. Typing into a digit goes through ReadTime, which builds the
 * seconds from the digits, while the plus and minus buttons change the seconds directly. Both
 * paths clamp the value and then call PreviewTime, which rewrites the digits from the seconds.
 * Confirming stores the value in AppContext.conf and updates MainWindow. Losing focus closes the
 * window unless an ignore flag was set just before, either the app-wide one or this window's own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Classes.Config;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for SetTimerWindow.xaml
    /// </summary>
    public partial class SetTimerWindow : Window
    {
        /// <summary>
        /// Set by the constructor and cleared in window_Closing, so it holds the open instance or
        /// null.
        /// </summary>
        public static SetTimerWindow current;
        /// <summary>
        /// Length being edited, in seconds; it is written back to conf.time_set only by
        /// btn_confirm_Click.
        /// </summary>
        public int time_to_set;
        /// <summary>
        /// Set before this window opens its own child so that the Deactivated event this causes is
        /// skipped once; window_Deactivated clears it.
        /// </summary>
        bool ignore_deactivate;

        public SetTimerWindow()
        {
            InitializeComponent();

            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {            
            AppContext.conf.time_set = time_to_set;
            MainWindow.current.AdjustPomodoro();
            AppContext.conf.SaveToFileAsync("");
            // The timer is stopped first. time_using then takes the new length only when
            // timer_state reads Ready afterwards.
            MainWindow.current.TimerStop();
            if (MainWindow.current.timer_state == (int)TimerState.Ready)
                AppContext.conf.time_using = AppContext.conf.time_set;
            
            AppContext.CloseChild(this);
            MainWindow.current.CloseSettingsWindow();
        }

        /// <summary>
        /// Caps the tens digits of minutes and seconds at 5, so a typed 7 in digit_2 becomes 5 and
        /// the value stays at 59 or below.
        /// </summary>
        void NormalizeDigits()
        {
            // 两位数数字范围是60分钟
            if (digit_2.Digit > 5)
                digit_2.Digit = 5;

            // 两位数数字范围是60秒
            if (digit_4.Digit > 5)
                digit_4.Digit = 5;
        }

        void ReadTime()
        {
            NormalizeDigits();

            try
            {
                // The digits weigh 10h, 1h, 10m, 1m, 10s and 1s; for example, 0,1,2,5,3,0 gives
                // 3600+1200+300+30 = 5130 seconds.
                int time = digit_0.Digit * 36000 + digit_1.Digit * 3600 + digit_2.Digit * 600 + digit_3.Digit * 60 + digit_4.Digit * 10 + digit_5.Digit;
                time_to_set = time;
            }
            catch (Exception) { }


            // The upper bound is 86400 seconds (24 hours) for Pro and 1200 seconds (20 minutes)
            // otherwise; digit_PlusClicked applies the same bound.
            int max_time = (AppContext.IsPro) ? 24 * 3600 : 20 * 60;

            if (time_to_set > max_time)
            {
                time_to_set = max_time;

                if (!AppContext.IsPro)
                    ShowUpgradeHint();
            }

            // Rewrites the digits from the clamped total, so a capped entry is shown as it is
            // stored.
            PreviewTime();
        }

        void ShowUpgradeHint()
        {
            // The child window below takes focus, and this flag keeps window_Deactivated from
            // closing this window because of it.
            ignore_deactivate = true;

            SoundWindowFree sw = new SoundWindowFree();
            sw.line_0.Text = "Free timer is limited to 20 minutes.";
            sw.line_1.Text = "Please upgrade to unlock.";
            AppContext.ShowChildWindow(this, sw, 0, false, false);
        }

        private void digit_0_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the tens-of-hours digit opens the same hint whatever the edition.
            ShowUpgradeHint();
        }

        private void digit_PlusClicked(object sender, EventArgs e)
        {
            // digit_5, or any other sender, keeps the step of 1 second.
            int plus = 1;

            if (sender == this.digit_4)
                plus = 10;
            else if (sender == this.digit_3)
                plus = 60;
            else if (sender == this.digit_2)
                plus = 600;
            else if (sender == this.digit_1)
                plus = 3600;
            else if (sender == this.digit_0)
                plus = 36000;

            // The step is added in seconds, so carries cross digits: 55 s plus 10 becomes 65 s,
            // which PreviewTime shows as 1 minute 5 seconds.
            time_to_set += plus;

            int max_time = (AppContext.IsPro) ? 24 * 3600 : 20 * 60;

            if (time_to_set > max_time)
            {
                time_to_set = max_time;

                if (!AppContext.IsPro)
                    ShowUpgradeHint();
            }

            PreviewTime();
        }

        private void digit_MinusClicked(object sender, EventArgs e)
        {
            int minus = 1;

            if (sender == this.digit_4)
                minus = 10;
            else if (sender == this.digit_3)
                minus = 60;
            else if (sender == this.digit_2)
                minus = 600;
            else if (sender == this.digit_1)
                minus = 3600;
            else if (sender == this.digit_0)
                minus = 36000;

            // The step is subtracted in seconds, and the result is floored at 1 second; for
            // example, 1200 minus 36000 becomes 1.
            time_to_set -= minus;

            if (time_to_set < 1)
                time_to_set = 1;

            PreviewTime();
        }

        /// <summary>
        /// Splits time_to_set back into digits: 5130 gives hour 1, minute (5130-3600)/60 = 25 and
        /// second 30, shown as 01 25 30.
        /// </summary>
        void PreviewTime()
        {
            //设置的总秒数
            int total = time_to_set;

            // 设置的时
            int hour = total / 3600;

            // 设置的分
            int minute = (total - hour * 3600) / 60;

            // 设置的秒
            int second = total % 60;

            digit_0.Digit = hour / 10;
            digit_1.Digit = hour % 10;

            digit_2.Digit = minute / 10;
            digit_3.Digit = minute % 10;

            digit_4.Digit = second / 10;
            digit_5.Digit = second % 10;
        }
        
        // Shows the time being entered again, e.g. when the upgrade hint closes; Loaded reads
        // the stored one.
        private void window_Activated(object sender, EventArgs e)
        {
            PreviewTime();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            time_to_set = AppContext.conf.time_set;
            PreviewTime();
        }

        private void window_Initialized(object sender, EventArgs e)
        {
            // Both window_Initialized and window_Loaded start from the stored conf.time_set.
            time_to_set = AppContext.conf.time_set;
            PreviewTime();
        }

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            // 获得焦点时选中文字
            TextBox tb = sender as TextBox;
            // SelectAll is queued on the dispatcher instead of being called here, so it runs after
            // the focus change has been handled.
            tb.Dispatcher.BeginInvoke(new Action(() => { tb.SelectAll(); }));            
        }

        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // When the box is full and nothing is selected, selecting one character lets the next
            // keystroke replace it instead of being refused by MaxLength.
            if (tb.Text.Length == tb.MaxLength && tb.SelectedText == "")
                tb.SelectionLength = 1;
        }

        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            // 读取时间
            ReadTime();
        }

        private void window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Setting the app-wide flag first means that, if Deactivated fires during the
                // close, window_Deactivated returns early instead of also closing the settings
                // window.
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void digit_DigitChanged(object sender, EventArgs e)
        {
            ReadTime();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.ignore_deactivate = true;    // 防止 Deactivated 事件关闭主窗口

            AppContext.CloseChild(this);
        }

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        private void window_Deactivated(object sender, EventArgs e)
        {
            // The app-wide flag is checked first; if both flags are set, only that flag is
            // cleared, and the local one waits for the next deactivation.
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }

            if (ignore_deactivate)
            {
                ignore_deactivate = false;
                return;
            }

            // Any other loss of focus, such as a click elsewhere, closes this window.
            AppContext.CloseChild(this);

            // 让SettingsWindow模拟自己失活
            if (SettingsWindow.current != null)
            {
                // If the pointer is over the settings window, that window takes focus back;
                // otherwise it is closed too.
                if (SettingsWindow.current.mouse_in)
                    SettingsWindow.current.Activate();
                else
                    MainWindow.current.CloseSettingsWindow();
            }
        }

        private void digit_DigitInputed(object sender, EventArgs e)
        {
            TimerDigit digit = sender as TimerDigit;
            // After a digit is typed, selection moves to the next digit; digit_5 has no successor,
            // so entry stops there.
            if (digit == this.digit_0)
            {
                digit_1.SelectAll();
            }
            else if (digit == this.digit_1)
            {
                digit_2.SelectAll();
            }
            else if (digit == this.digit_2)
            {
                digit_3.SelectAll();
            }
            else if (digit == this.digit_3)
            {
                digit_4.SelectAll();
            }
            else if (digit == this.digit_4)
            {
                digit_5.SelectAll();
            }
        }
    }
}
