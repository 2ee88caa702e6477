/*
 * Drives a WPF countdown, count-up, stopwatch or pomodoro readout: it formats digits and draws a
 * two-part progress ring around them. Assigning Time is the entry point. It runs UpdateDisplay,
 * which first advances any blink, then hands off by pomodoro mode or count_type to one of four
 * UpdateTimer methods. Each picks a ring fraction for UpdateCircle and calls ShowSeconds, which
 * lays out the digits and calls SecondChanged when the shown whole second changes; SecondChanged
 * handles sounds, colours, the task name and the timeout screen. The flags, the last shown second
 * and blink_start persist between calls, and MainWindow.current must exist before construction.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using Classes.Config;

namespace ProductivityTimer.CustomControls
{
    /// <summary>
    /// Interaction logic for TimerDisplay.xaml
    /// </summary>
    public partial class TimerDisplay : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by HandleChangeColor once a threshold is crossed; reaching red also sets the yellow
        /// flag. Nothing in this class clears either flag.
        /// </summary>
        public bool changed_red;
        public bool changed_yellow;
        /// <summary>
        /// Limits the timeout sound to one play; HandleSoundNotifications and HandleTimeoutPomodoro
        /// both set it, and this class never clears it.
        /// </summary>
        public bool sound_timeout_played;
        MainWindow mw;
        public double mwWidth;
        public double mwHeight;
        /// <summary>
        /// pathA is the progress arc and pathB the remaining arc; UpdateCircle gives each a path
        /// markup string through DataContext.
        /// </summary>
        Path pathA;
        Path pathB;
        /// <summary>
        /// Elapsed time in fractional seconds, as last passed to the Time setter.
        /// </summary>
        private double _time;
        private int _seconds = 120;
        public int last_sec;
        /// <summary>
        /// Starts far below any real value, so the first ShowSeconds call always counts as a change
        /// and triggers SecondChanged.
        /// </summary>
        public int second_to_display_last = -10000;
        /// <summary>
        /// Whole seconds actually rendered, after rounding and after any overtime remapping or
        /// clamping in ShowSeconds.
        /// </summary>
        private int seconds_to_display;
        /// <summary>
        /// Timestamp when the current blink began; any value below 1 means no blink is running, and
        /// blink_time is the blink length in seconds.
        /// </summary>
        double blink_start;
        double blink_time = 3;

        /// <summary>
        /// The ring paths are looked up by name on MainWindow.current, so the main window must be
        /// created and assigned before this control.
        /// </summary>
        public TimerDisplay()
        {
            InitializeComponent();
            pathA = (Path)MainWindow.current.FindName("the_pathA");
            pathB = (Path)MainWindow.current.FindName("the_pathB");
            mw = MainWindow.current;
        }

        public void SetScreenSize(double _width, double _height)
        {
            mwHeight = _height;
            mwWidth = _width;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so the event can fire before
        /// anything binds to the control.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Every assignment redraws the whole control and then notifies bindings, even when the
        /// value is unchanged.
        /// </summary>
        public double Time
        {
            get { return _time; }
            set
            {
                _time = value;
                // Whole elapsed seconds, floored: 12.7 becomes 12.
                _seconds = (int)Math.Floor(_time);
                UpdateDisplay();
                NotifyPropertyChanged("Time");
            }
        }

        /// <summary>
        /// Replaces the control's Foreground brush, which the digit labels inherit unless they set
        /// their own.
        /// </summary>
        void SetDigitColor(Color color)
        {
            Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// Pomodoro mode uses the current task's length; the other modes use conf.time_using.
        /// </summary>
        public double GetTargetTime()
        {
            if (AppContext.IsPomodoro)
            {
                return AppContext.conf.tasks[AppContext.pomodoro_task].time;
            }
            else
            {
                return AppContext.conf.time_using;
            }
        }

        /// <summary>
        /// BlinkHandle runs first, so any Opacity set later in the same update by the timeout
        /// screen logic overrides the blink.
        /// </summary>
        public void UpdateDisplay()
        {
            BlinkHandle();

            if (AppContext.IsPomodoro)
            {
                UpdateTimerPomodoro();
            }
            else
            {
                // Update Button Elements
                switch (AppContext.conf.count_type)
                {
                    // An unknown count_type falls to the empty default, and the digits and ring
                    // are left as they were.
                    case AppConfiguration.count_type_count_down:
                        UpdateTimerCountDown();
                        break;
                    case AppConfiguration.count_type_count_up:
                        UpdateTimerCountUp();
                        break;
                    case AppConfiguration.count_type_count_stopwatch:
                        UpdateTimerStopWatch();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Count-down rounds up, so 59.2 seconds left shows as 60 and zero appears only on reaching
        /// zero. Count-up and stopwatch round down.
        /// </summary>
        void ShowSeconds(double time_to_display)
        {
            bool countDown = AppContext.conf.count_type == AppConfiguration.count_type_count_down;
            if (countDown)
            {
                seconds_to_display = (int)Math.Ceiling(time_to_display);
            }
            else
            {
                seconds_to_display = (int)Math.Floor(time_to_display);
            }

            // A change in the rounded second is the per-second signal that triggers sounds,
            // colours and timeout handling in SecondChanged.
            if (seconds_to_display != second_to_display_last)
            {
                SecondChanged(false);
                second_to_display_last = seconds_to_display;
            }

            if (!AppContext.IsPomodoro)
            {
                // Overtime means a count-down below zero or a count-up at or beyond time_using;
                // pomodoro handles its own overrun.
                if ((AppContext.conf.count_type == AppConfiguration.count_type_count_down && seconds_to_display < 0) || (AppContext.conf.count_type == AppConfiguration.count_type_count_up && seconds_to_display >= AppContext.conf.time_using))
                {
                    if (AppContext.conf.show_extended_time)
                    {
                        // Extended time shows how far past the target the timer is. With a
                        // count-up target of 300 and 315 shown, the display is 15; a count-down at
                        // -7 shows 7. The remapped value is stored as the last shown second.
                        seconds_to_display = (AppContext.conf.count_type == AppConfiguration.count_type_count_up) ? (seconds_to_display - AppContext.conf.time_using) : Math.Abs(seconds_to_display);
                        second_to_display_last = seconds_to_display;
                    }
                    else
                    {
                        // Without extended time the display holds at the target on count-up, or at
                        // 0 on count-down.
                        seconds_to_display = (AppContext.conf.count_type == AppConfiguration.count_type_count_up) ? AppContext.conf.time_using : 0;
                    }
                }
            }

            // When the control has not been laid out yet, its width is 0 and a fallback size is
            // used; the timer_style branch below recomputes the size from the width.
            double fontsize = (timerDisplay.ActualWidth) * 0.48;
            if (fontsize < 1)
            {
                fontsize = 100;
            }

            // True selects a pair of two-digit fields, such as mm:ss or hh:mm; false shows one
            // large number for the biggest non-zero unit.
            bool doubledigits = AppContext.IsPomodoro ? AppContext.conf.show_full_digits : AppContext.conf.double_digits;
            // Overtime in extended mode always uses the paired format.
            if (time_to_display < 0 && AppContext.conf.show_extended_time)
            {
                doubledigits = true;
            }

            int hours, minutes, seconds;
            if (doubledigits)
            {
                // For 3725 seconds this gives 1 hour, 2 minutes and 5 seconds.
                hours = seconds_to_display / 3600;
                minutes = (seconds_to_display % 3600) / 60;
                seconds = seconds_to_display % 60;
            }
            else
            {
                hours = seconds_to_display / 3600;
                minutes = ((seconds_to_display % 3600) / 60);
                seconds = ((seconds_to_display % 3600) % 60);
                // In single mode a count-down rounds minutes up, so 150 seconds shows 3. The
                // special case keeps 59.4 seconds left, which ceil turns into 60, showing as 60
                // seconds rather than 1 minute.
                if (minutes > 0)
                {
                    if (countDown)
                    {
                        if (seconds_to_display == 60 && time_to_display < 60)
                        {
                            minutes = 0;
                            seconds = 60;
                        }
                        else
                        {
                            minutes = (int)Math.Ceiling((seconds_to_display % 3600) / 60.0);
                        }
                    }
                    else
                    {
                        minutes = (int)Math.Floor((seconds_to_display % 3600) / 60.0);
                    }
                }
                // Hours follow the same rule: 5400 seconds counting down shows 2, and 3600 just
                // below an hour shows as 60 minutes.
                if (hours > 0)
                {
                    if (countDown)
                    {
                        if (seconds_to_display == 3600 && time_to_display < 3600)
                        {
                            hours = 0;
                            minutes = 60;
                        }
                        else
                        {
                            hours = (int)Math.Ceiling((double)seconds_to_display / 3600);
                        }
                    }
                    else
                    {
                        hours = (int)Math.Floor((double)seconds_to_display / 3600);
                    }
                }
            }

            // All sizes scale with the control's rendered width. Style 0 uses a light weight; any
            // other style uses bold with slightly narrower cells.
            float width = (float)timerDisplay.ActualWidth;
            float char_drop_per = 0.6f;
            float char_width;
            if (AppContext.conf.timer_style == 0)
            {
                digit_0.FontWeight = FontWeights.Light;
                digit_1.FontWeight = FontWeights.Light;
                digit_2.FontWeight = FontWeights.Light;
                digit_3.FontWeight = FontWeights.Light;
                digit_h.FontWeight = FontWeights.Light;
                digit_h_single.FontWeight = FontWeights.Light;
                separator.FontWeight = FontWeights.Light;

                // A width of 400 gives a cell width of 74 and a font size of 148.
                char_width = width * 0.185f;
                fontsize = char_width * 2;
            }
            else
            {
                digit_0.FontWeight = FontWeights.Bold;
                digit_1.FontWeight = FontWeights.Bold;
                digit_2.FontWeight = FontWeights.Bold;
                digit_3.FontWeight = FontWeights.Bold;
                digit_h.FontWeight = FontWeights.Bold;
                digit_h_single.FontWeight = FontWeights.Bold;
                separator.FontWeight = FontWeights.Bold;
                // HACK: add more size if bold
                char_width = width * 0.178f;
                // For bold, a width of 400 gives a cell width of 71.2 and a font size of about
                // 128.
                fontsize = char_width * 1.8f;
            }
            if (fontsize < 1)
            {
                fontsize = 120;
            }

            // Make big if I don't have double digits
            if (!doubledigits)
            {
                // Single-number mode has only two digit cells, so everything is scaled up by 1.4.
                char_width *= 1.4f;
                fontsize *= 1.4f;
            }
            
            timerDisplay.FontSize = fontsize;

            

            digit_0.Width = char_width;
            digit_1.Width = char_width;
            digit_2.Width = char_width;
            digit_3.Width = char_width;
            // The hour suffix cells are 60 percent as wide as a digit cell.
            digit_h.Width = char_width * char_drop_per;
            digit_h_single.Width = char_width * char_drop_per;

            // Of the two hour suffixes, one belongs to paired mode and the other to single mode;
            // each shows only when hours are non-zero.
            digit_h.Visibility = ((hours > 0) && doubledigits) ? Visibility.Visible : Visibility.Collapsed;
            digit_h_single.Visibility = ((hours > 0) && !doubledigits) ? Visibility.Visible : Visibility.Collapsed;

            Thickness margin = textGrid.Margin;
            double hourPlus = (digit_h.Visibility != Visibility.Visible || doubledigits) ? 0 : digit_h.Width;
            margin.Right = hourPlus;
            textGrid.Margin = margin;

            if (digit_h.Visibility == Visibility.Visible)
            {
                margin = digit_h.Margin;
                margin.Right = hourPlus;
                digit_h.Margin = margin;
            }

            if (doubledigits)
            {
                digit_0.Visibility = Visibility.Visible;
                digit_1.Visibility = Visibility.Visible;
                digit_2.Visibility = Visibility.Visible;
                digit_3.Visibility = Visibility.Visible;
                separator.Visibility = Visibility.Visible;

                // With hours, the pair is HH MM, so 3725 seconds shows 01 02; otherwise it is MM
                // SS, so 125 seconds shows 02 05.
                if (hours > 0)
                {
                    digit_0.Content = (hours / 10).ToString();
                    digit_1.Content = (hours % 10).ToString();
                    digit_2.Content = (minutes / 10).ToString();
                    digit_3.Content = (minutes % 10).ToString();

                    digit_h.FontSize = fontsize * 0.4f;
                }
                else
                {
                    digit_0.Content = (minutes / 10).ToString();
                    digit_1.Content = (minutes % 10).ToString();
                    digit_2.Content = (seconds / 10).ToString();
                    digit_3.Content = (seconds % 10).ToString();
                }

                // A leading zero is Hidden rather than Collapsed, so it keeps its space and the
                // remaining digits do not shift.
                if (digit_0.Content.ToString().CompareTo("0") == 0)
                {
                    digit_0.Visibility = Visibility.Hidden;
                }
                else
                {
                    digit_0.Visibility = Visibility.Visible;
                }



                // The suffix is pushed further right when the leading digit is hidden, so the gap
                // between the suffix and the visible digits stays the same.
                if (digit_h.Visibility == Visibility.Visible)
                {
                    if (digit_0.Visibility == Visibility.Visible)
                    {
                        digit_h.Margin = new Thickness(0, 0, width * 0.06f, width * 0.3f);
                    }
                    else
                    {
                        digit_h.Margin = new Thickness(0, 0, width * 0.225f, width * 0.3f);
                    }
                }
            }
            else
            {
                // Single mode uses only digit_2 and digit_3 as the tens and units of one number;
                // the other cells stay hidden but keep their space.
                digit_0.Visibility = Visibility.Hidden;
                digit_1.Visibility = Visibility.Hidden;
                separator.Visibility = Visibility.Hidden;

                digit_2.Visibility = Visibility.Visible;
                digit_3.Visibility = Visibility.Visible;

                if (hours > 0)
                {
                    // Fewer than ten hours leaves the tens cell hidden.
                    if (hours < 10)
                    {
                        digit_2.Visibility = Visibility.Hidden;
                    }


                    digit_2.Content = (hours / 10).ToString();
                    digit_3.Content = (hours % 10).ToString();

                    digit_h_single.FontSize = fontsize * 0.4f * 1.4f;
                    digit_h_single.Margin = new Thickness(0, 0, 0, width * 0.2f * 1.7f);
                }
                else
                {
                    // Minutes are shown while any remain, otherwise seconds. A count-down of 150
                    // seconds shows 3, and 45 seconds shows 45.
                    if (minutes > 0)
                    {
                        digit_2.Content = (minutes / 10).ToString();
                        digit_3.Content = (minutes % 10).ToString();
                    }
                    else
                    {
                        digit_2.Content = (seconds / 10).ToString();
                        digit_3.Content = (seconds % 10).ToString();
                    }
                }

                // The tens cell is hidden whenever its digit is zero, so 7 appears as a lone 7.
                if (digit_2.Content.ToString().CompareTo("0") == 0)
                {
                    digit_2.Visibility = Visibility.Hidden;
                }
                else
                {
                    digit_2.Visibility = Visibility.Visible;
                }
            }


        }
        /// <summary>
        /// Runs only while the timer is Playing. Time left is rounded up from the target minus
        /// elapsed time: a target of 300 with 240.3 elapsed gives 60. With reset set, sounds are
        /// skipped and the digits are first reset to white.
        /// </summary>
        public void SecondChanged(bool reset = false)
        {
            if (MainWindow.current.timer_state != (int)TimerState.Playing)
            {
                return;
            }

            double time_target = AppContext.IsPomodoro ? AppContext.conf.tasks[AppContext.pomodoro_task].time : AppContext.conf.time_using;
            double timeleft = time_target - _time;
            int timeleft_seconds = (int)Math.Ceiling(timeleft);

            // Second change actions
            if (!reset)
                HandleSoundNotifications(timeleft_seconds, timeleft <= 0);

            if (AppContext.IsPomodoro)
            {
                UpdateTaskName();
            }
            if (AppContext.conf.count_type != AppConfiguration.count_type_count_stopwatch)
            {
                HandleChangeColor(timeleft_seconds, reset);
            }
            
            // Outside pomodoro, a count-down or count-up calls ShowTimeout on every shown-second
            // change once time left reaches zero.
            if(!AppContext.IsPomodoro && timeleft <= 0) // The timeout screen makes this unnecessary for pomodoro -> breaks pomodoro
            if(AppContext.conf.count_type == AppConfiguration.count_type_count_down || AppContext.conf.count_type == AppConfiguration.count_type_count_up)
                {
                    ShowTimeout();
                }
        }
        /// <summary>
        /// Builds two arc paths that meet at the point for time/max_time: pathA runs from the top
        /// of the circle to that point, and pathB covers the rest. filling flips the sweep
        /// direction. An arc whose start and end coincide draws nothing, so the fraction is clamped
        /// to between 0.001 and 0.999, and the nearly full arc gets Z to close its small gap.
        /// </summary>
        private void UpdateCircle(float time, float max_time, bool filling)
        {
            if (mw.the_pathA.Visibility == Visibility.Collapsed)
                return;

            float time_percent = time / max_time;
            string ending = "";
            string ending2 = "";

            // Escape full circle rendering issue - so ugly, too bad!
            if(time_percent < 0.001f)
            {
                time_percent = 0.001f;
                if (!filling)
                {
                    ending = "Z";
                }
                else
                {
                    ending2 = "Z";
                }
            }
            if(time_percent > 0.999f)
            {
                time_percent = 0.999f;
                if (filling)
                {
                    ending = "Z";
                }
                else
                {
                    ending2 = "Z";
                }
            }
// A = M<CenterX>,<CenterY> A<OuterRadius>,<OuterRadius> 0 <IsLargeArc> 1 <EndX>,<EndY> Z 
            float pi = (float)Math.PI;
            // The angle is measured clockwise from the top: sin gives x and minus cos gives y, so
            // a fraction of 0.25 lands at (cx + r, cy).
            float angle = time_percent * pi * 2;

            // The circle fits a square the width of the main window less 10.
            float w = (float)(mw.ActualWidth - 10);
            float h = w;

            float cx = w * 0.5f;
            float cy = h * 0.5f;

            // The radius is reduced by half the stroke width and by the offset, so the stroke
            // stays inside the square.
            float r2 = (cx < cy ? cx : cy) - mw.StrokeSize * 0.5f - mw.StrokeOffset;
            // Decimal commas are swapped for points so that cultures using a comma still produce
            // valid path markup.
            string r2_p = r2.ToString("0.00").Replace(",", ".");

            float dx = (cx + r2 * (float)Math.Sin(angle));
            float dy = (cy - r2 * (float)Math.Cos(angle));

            // When filling, pathA is the large arc past the halfway point; when draining, it is
            // the large arc before it. Filling at 0.75 gives 1.5π > π, so the flag is 1. pathB
            // takes the opposite large-arc and sweep flags, so the two arcs together close the
            // circle.
            int large_arc = (angle > pi && filling || angle < pi && !filling) ? 1 : 0;
            int sweep = (filling) ? 1 : 0;
            int large_arc2 = (large_arc + 1) % 2;
            int sweep2 = (sweep + 1) % 2;
            // Nothing has filled yet at time zero, so pathA is hidden instead of being drawn as a
            // clamped sliver.
            if (time == 0 & filling)
            {
                pathA.Visibility = Visibility.Hidden;
            }
            else
            {
                pathA.Visibility = Visibility.Visible;
                pathA.DataContext = "M" + cx.ToString("0.00000").Replace(",", ".") + "," + (cy - r2).ToString("0.00000").Replace(",", ".") + " A" + r2_p + "," + r2_p + " 0 " + large_arc.ToString() + " " + sweep.ToString() + " " + dx.ToString("0.00000").Replace(",", ".") + ", " + dy.ToString("0.00000").Replace(",", ".") + " " + ending;
            }
            pathB.DataContext = "M" + cx.ToString("0.00000").Replace(",", ".") + "," + (cy - r2).ToString("0.00000").Replace(",", ".") + " A" + r2_p + "," + r2_p + " 0 " + large_arc2.ToString() + " " + sweep2.ToString() + " " + dx.ToString("0.00000").Replace(",", ".") + ", " + dy.ToString("0.00000").Replace(",", ".") + " " + ending2;
        }

        /// <summary>
        /// timeleft is whole seconds left, rounded up. A tick plays every second except during
        /// non-pomodoro overtime. Notifications fire on exact matches, so a value of 300 triggers
        /// the five-minute alert, and the last-5 option fires on 5, 4, 3, 2 and 1.
        /// </summary>
        private void HandleSoundNotifications(int timeleft, bool timeout)
        {
            if (AppContext.conf.ticking_sound)
            {
                if (!timeout || AppContext.IsPomodoro)
                {
                    MainWindow.current.tickSound.Rewind();
                    MainWindow.current.tickSound.Play(false);
                }
            }

            // Notification sounds are checked only outside pomodoro mode, when notification_sound
            // is on and the mode is not stopwatch.
            if (!AppContext.IsPomodoro && ((!AppContext.IsPomodoro && AppContext.conf.notification_sound && AppContext.conf.count_type != AppConfiguration.count_type_count_stopwatch) || (AppContext.IsPomodoro && AppContext.conf.pm_notification_sound)))
            {
                NotificationSettings not_settings = AppContext.IsPomodoro ? AppContext.conf.not_settings_pomodoro : AppContext.conf.not_settings_main;

                if ((not_settings.on_5_minute && timeleft == 5 * 60) ||
                    (not_settings.on_1_minute && timeleft == 60) ||
                    (not_settings.on_30_seconds && timeleft == 30) ||
                    (not_settings.on_last_5 && timeleft <= 5 && timeleft > 0) ||
                    (not_settings.custom_0 && timeleft == not_settings.custom_0_time) ||
                    (not_settings.custom_1 && timeleft == not_settings.custom_1_time) ||
                    (not_settings.custom_2 && timeleft == not_settings.custom_2_time))
                {
                    // The extra option also starts a blink of the digits alongside the sound.
                    if (not_settings.extra)
                        BlinkStart();

                    // Rewinding to zero lets the sound replay even if the previous play has not
                    // finished.
                    MainWindow.current.notifySound.Position = new TimeSpan(0, 0, 0);
                    MainWindow.current.notifySound.Play();
                }
            }

            // The selected timeout sound plays once at timeout outside pomodoro, and the flag
            // blocks repeats on later seconds.
            if (!AppContext.IsPomodoro && timeout && AppContext.conf.timeout_sound && !sound_timeout_played)
            {
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Position = new TimeSpan(0, 0, 0);
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Play();
                sound_timeout_played = true;
            }
        }

        /// <summary>
        /// Red is tested before yellow, so it wins. With red at 10 and yellow at 30, 25 seconds
        /// left gives yellow and 8 gives red. Colours change only outside pomodoro and
        /// black-and-white mode; the circle colour goes on pathA's stroke.
        /// </summary>
        public void HandleChangeColor(int timeleft, bool reset = false)
        {
            // Turn On Color Change
            if (reset)
            {
                SetDigitColor(Colors.White);
            }
            if (AppContext.conf.count_type != AppConfiguration.count_type_count_stopwatch)
            {
                if ((AppContext.conf.change_circle_color || AppContext.conf.change_number_color))
                {
                    if (timeleft <= AppContext.conf.change_red_time && !AppContext.IsPomodoro && !AppContext.conf.black_white)
                    {
                        if (AppContext.conf.change_number_color)
                            SetDigitColor(Colors.Red);
                        if (AppContext.conf.change_circle_color)
                            MainWindow.current.the_pathA.Stroke = new SolidColorBrush(Colors.Red);
                        changed_red = true;
                        changed_yellow = true;

                    }
                    else if (timeleft <= AppContext.conf.change_yellow_time && !AppContext.IsPomodoro && !AppContext.conf.black_white)
                    {
                        if (AppContext.conf.change_number_color)
                            SetDigitColor(Colors.Yellow);
                        if (AppContext.conf.change_circle_color)
                            MainWindow.current.the_pathA.Stroke = new SolidColorBrush(Colors.Yellow);
                        changed_yellow = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pulses the timeout icon during overtime. In C# the remainder takes the sign of the
        /// dividend, so negative time gives a mod in (-5, 0]. At -3.5 seconds, mod is -4.5, shifted
        /// to 0, giving opacity 0; at -3, it shifts to 0.5, giving 1. The icon dips to transparent
        /// once every five seconds.
        /// </summary>
        private void HandleTimeoutIconBlink(float timeleft)
        {
            float mod = (timeleft - 1) % -5;

            if (mod < -3) // show icon
            {
                mod += 4.5f;

                if (mod < 0.7f && mod > -0.7f)
                {
                    mod *= 2;
                    mod = Math.Min(Math.Abs(mod), 1);
                    mw.timeoutWatchIcon.Opacity = mod;
                }
            }
        }

        // Handles timeout screen animation. Time - seconds passed, time_target - whole duration, timeout - whether we're in timeout or extended time phase
        private void HandleTimeoutScreen(double time, double time_target, bool timeout)
        {
            // Acts only within one second either side of the target, and never for the stopwatch.
            double time_left = time_target - time;

            // 1 sec limit may lead to false test (e.g. timeout screen seen - not visible correctly in Wpf). Additional condition here -> AppContext.conf.count_type != AppConfiguration.count_type_count_stopwatch
            if (AppContext.conf.count_type != AppConfiguration.count_type_count_stopwatch && (time_left <= 1d && time_left >= -1d))
            {
                // Fades from 0 to 1 over about 0.59 seconds after the target, since the rate is
                // 1.7 per second: at 0.3 seconds over it is 0.51. Before timeout it stays 0.
                double val_a = timeout ? Math.Min((0 - time_left) * 1.7, 1) : 0;

                mw.timeoutScreen.Visibility = Visibility.Visible;

                // Extended time keeps the digits running and fades in only the small timeout
                // element.
                if (AppContext.conf.show_extended_time) // if time not stopped
                {
                    mw.vb_Timeout_Small.Visibility = Visibility.Visible;
                    mw.vb_Timeout_Small.Opacity = val_a;
                }
                else
                {
                    // With timeout_display 0, the watch icon fades in as the digits fade out. With
                    // a red background this follows val_a; otherwise it starts only after zero and
                    // uses a slower one-second fade.
                    if (AppContext.conf.timeout_display == 0) // if need to hide timer and show watch icon first
                    {
                        if (AppContext.conf.red_background)
                        {
                            mw.timeoutWatchIcon.Visibility = Visibility.Visible;
                            mw.timeoutWatchIcon.Opacity = val_a;

                            Opacity = 1 - val_a; // set timer to invisible                
                        }
                        else if (time_left < 0)
                        {
                            val_a = Math.Min(-time_left, 1);
                            mw.timeoutWatchIcon.Visibility = Visibility.Visible;
                            mw.timeoutWatchIcon.Opacity = val_a;
                            Opacity = 1 - val_a; // set timer to invisible   
                        }
                    }
                    else // if need to show timer anyway
                    {
                        mw.timeoutWatchIcon.Visibility = Visibility.Hidden;
                        Opacity = 1; // keep timer visible
                    }
                }

                // The background fades in with the same value, red when colour and red_background
                // are on, otherwise almost transparent black.
                mw.timeoutBG.Visibility = Visibility.Visible;
                mw.timeoutBG.Opacity = val_a;
                if (!AppContext.conf.black_white && AppContext.conf.red_background)
                {
                    mw.timeoutBG.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0xF7, 0x3B, 0x2E)); //#F73B2E
                }
                else
                {
                    mw.timeoutBG.Fill = new SolidColorBrush(Color.FromArgb(2, 0, 0, 0));
                }
            }
        }

        // Handle timer change for first timeout second
        private void ShowTimeout()
        {
            // Hides both ring arcs. Extended-time mode then only shows its small overtime elements
            // and returns, leaving the buttons untouched.
            mw.the_pathA.Visibility = Visibility.Hidden;
            mw.the_pathB.Visibility = Visibility.Hidden;
            if (AppContext.conf.show_extended_time)
            {
                ShowExtendedTimeElements();
                return;
            }
            mw.btn_pause.Visibility = Visibility.Hidden;
            mw.btn_play.Visibility = Visibility.Hidden;
            mw.btn_stop.Visibility = Visibility.Hidden;
            mw.vb_Timeout_Small.Visibility = Visibility.Hidden;
            mw.timeoutScreen.Visibility = Visibility.Visible;

            // timeout_display 0 replaces the digits with the watch icon; any other value keeps the
            // digits visible in white.
            if (AppContext.conf.timeout_display == 0)
            {
                mw.timeoutWatchIcon.Visibility = Visibility.Visible;
                mw.timerDisplay.Visibility = Visibility.Hidden;
            }
            else
            {
                mw.timeoutWatchIcon.Visibility = Visibility.Hidden;
                mw.timerDisplay.Visibility = Visibility.Visible;

                Foreground = new SolidColorBrush(Colors.White);
            }

            // Extend timer - indent so first tick is large), better from 3 secs
            if (AppContext.conf.auto_restart && mw.start_time < 10)
            {
                mw.start_time = MainWindow.Timestamp() + 3;
            }

        }

        /// <summary>
        /// Used by ShowTimeout in extended-time mode; it hides the large icons and the ring and
        /// keeps the running digits white.
        /// </summary>
        private void ShowExtendedTimeElements()
        {
            mw.timeoutScreen.Visibility = Visibility.Visible;
            mw.timeoutPomodoroIcon.Visibility = Visibility.Hidden;
            mw.timeoutWatchIcon.Visibility = Visibility.Hidden;
            mw.vb_Timeout_Small.Visibility = Visibility.Visible;
            
            mw.the_pathA.Visibility = Visibility.Hidden;
            mw.the_pathB.Visibility = Visibility.Hidden;

            Foreground = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Handles the final pomodoro phase and switches to the next task
        /// </summary>
        /// <param name="seconds_to_display">seconds, gets set to 0 on triggered switch</param>
        /// <param name="timeleft">time left, used to sync the actual task switch and the display of <paramref name="seconds_to_display"/></param>
        private void HandleTimeoutPomodoro(ref int seconds_to_display, float timeleft)
        {
            // Called from UpdateTimerPomodoro on every update once the task's work time is over,
            // with seconds_to_display holding whole seconds left in the break.
            int index = AppContext.pomodoro_task;

            bool last_task = false;

            // The index test comes first, so for an index above 6 the next task slot is never
            // read. Otherwise a disabled next task also ends the cycle. For the last task the
            // seconds are zeroed here, so the finish branch below runs at once with no break.
            if (index > 6 || !AppContext.conf.tasks[index + 1].enabled)
            {
                last_task = true;
                seconds_to_display = 0;
            }

            // Play a sound for last task?
            if (AppContext.conf.pm_notification_sound && !sound_timeout_played)
            {
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Position = new TimeSpan(0, 0, 0);
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Play();

                sound_timeout_played = true;
            }

            // Marks the task done only once, so dots and the background update a single time per
            // task.
            if ((!MainWindow.current.taskCompleted[index]))
            {
                MainWindow.current.taskCompleted[index] = true;

                
                MainWindow.current.UpdateTasksDots();

                if (!last_task)
                { 
                    MainWindow.current.PomodoroUpdateBackground(false);
                }
            }

            // Once the break has run out while Playing, PomodoroTaskBreakFinished moves the state
            // away from Playing, so this runs once. auto_progress then calls TimerPlay unless this
            // was the last task; otherwise the display holds at 0.
            if (seconds_to_display <= 0)
            {
                if (MainWindow.current.timer_state == (int)TimerState.Playing)
                {
                    PomodoroTaskBreakFinished();
                    if (last_task)
                    {
                        ShowPomodoroFinished();
                    }
                }

                if (AppContext.conf.auto_progress && !last_task)
                {
                    MainWindow.current.TimerPlay();
                }
                else
                {
                    seconds_to_display = 0;
                }
            }
        }

        /// <summary>
        /// A completed task shows a break label. It is a long break when (index + 1) divides evenly
        /// by long_break_after: with 4, index 3 gives "Long break". The text and its size are
        /// updated only when the label changes.
        /// </summary>
        public void UpdateTaskName()
        {
            int index = AppContext.pomodoro_task;
            PmTask task = AppContext.conf.tasks[index];

            string text = MainWindow.current.taskCompleted[index] ? (AppContext.conf.long_break && (index + 1) % AppContext.conf.long_break_after == 0 ? "Long break" : "Short break") : (task.name);

            if (MainWindow.current.pomodoro_taskname.Text.CompareTo(text) != 0)
            {
                MainWindow.current.pomodoro_taskname.Text = text;
                MainWindow.current.UpdateTaskNameSize();
            }
        }

        /// <summary>
        /// Handles the timer changes on the general pomodoro task finished phase
        /// </summary>
        private void PomodoroTaskBreakFinished()
        {
            // transition_offset is set to 2.5 seconds before the current timestamp, and the state
            // leaves Playing, which stops SecondChanged from acting.
            MainWindow.current.transition_offset = MainWindow.Timestamp() - 0.5 - 2;  
            MainWindow.current.timer_state = (int)TimerState.PomodoroBreakFinished;
            MainWindow.current.btn_pause.Visibility = Visibility.Hidden;
            MainWindow.current.btn_stop.Visibility = Visibility.Visible;
            MainWindow.current.btn_play.Visibility = Visibility.Visible;

            // The timeout sound plays again at the end of the break when pomodoro notifications
            // are on, whatever sound_timeout_played holds.
            if (AppContext.conf.pm_notification_sound)
            {
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Position = new TimeSpan(0, 0, 0);
                MainWindow.current.timeoutSounds[AppContext.conf.timeout_sound_index].Play();
            }
        }

        /// <summary>
        /// Starts blinking animation via changing <see cref="blink_start"/> - method <see cref="BlinkHandle"/> handles it then during updates
        /// </summary>
        private void BlinkStart()
        {
            // BlinkHandle picks this up on each following UpdateDisplay call.
            blink_start = MainWindow.Timestamp();
        }

        public void BlinkStop()
        {
            // Restores full opacity and clears blink_start so BlinkHandle returns early.
            Opacity = 1;
            blink_start = 0;
        }

        /// <summary>
        /// Handles blinking and gets called with every <see cref="UpdateDisplay"/> call. Sets <see cref="Opacity"/> to create blinking animation
        /// </summary>
        private void BlinkHandle()
        {
            // Opacity is |cos(4π·diff/3)|, so over the three seconds the digits fade to
            // transparent four times: diff 0.375 gives cos(π/2) = 0. BlinkStop then restores
            // opacity 1.
            if(blink_start < 1)
            {
                return;
            }

            double current = MainWindow.Timestamp();
            double diff = current - blink_start;

            if (diff > blink_time)
            {
                BlinkStop();
                return;
            }

            float mod = (float)(diff / blink_time);
            Opacity = Math.Abs(Math.Cos(mod * 4 * Math.PI));
        }

        /// <summary>
        /// Handles the ungraceful ending of pomodoro cycle
        /// </summary>
        private void ShowPomodoroFinished()
        {
            // Moves to PomodoroExtraTimeout, which UpdateTimerPomodoro treats separately. It hides
            // the ring, buttons, digits and task name, and shows the pomodoro icon fully opaque,
            // inset by 30 percent of the window width on each side.
            MainWindow.current.timer_state = (int)TimerState.PomodoroExtraTimeout;
            mw.the_pathA.Visibility = Visibility.Hidden;
            mw.the_pathB.Visibility = Visibility.Hidden;
            mw.btn_pause.Visibility = Visibility.Hidden;
            mw.btn_play.Visibility = Visibility.Hidden;
            mw.btn_stop.Visibility = Visibility.Hidden;
            mw.vb_Timeout_Small.Visibility = Visibility.Hidden;
            mw.timeoutScreen.Visibility = Visibility.Visible;
            mw.timeoutPomodoroIcon.Visibility = Visibility.Visible;
            mw.timeoutWatchIcon.Visibility = Visibility.Hidden;
            mw.timerDisplay.Visibility = Visibility.Hidden;
            mw.pomodoro_taskname_holder.Visibility = Visibility.Hidden;

            mw.timeoutScreen.Opacity = 1;

            mw.timeoutPomodoroIcon.Margin = new Thickness(mw.ActualWidth * 0.3);
        }

        /// <summary>
        /// Returns false without drawing when no task is selected, that is when the index is
        /// negative.
        /// </summary>
        private bool UpdateTimerPomodoro()
        {
            int index = AppContext.pomodoro_task;
            if (index < 0)
                return false;

            PmTask task = AppContext.conf.tasks[index];

            double time_target = task.time;

            double timeleft = time_target - _time;

            switch (MainWindow.current.timer_state)
            {
                case (int)TimerState.PomodoroExtraTimeout:
                    // In the final timeout state only the timeout screen and the watch icon's
                    // opacity are maintained.
                    if ((timeleft > -1 || mw.timeoutWatchIcon.Opacity < 1)) 
                    {
                        mw.timeoutScreen.Visibility = Visibility.Visible;
                        mw.timeoutWatchIcon.Opacity = Math.Max(-timeleft, 1);
                    }
                    break;

                // Before starting, the ring is empty and the digits show the task's full length.
                case (int)TimerState.Ready:
                    UpdateCircle(0, 1, false);
                    ShowSeconds(task.time);
                    break;

                // Main state logic here
                case (int)TimerState.Playing:
                case (int)TimerState.TimerPause:
                    
                    // During work time the ring tracks elapsed time against the task length.
                    double display_seconds = _time;
                    double display_total = task.time;
                    int seconds_to_display = (int)Math.Ceiling(timeleft);

                    // Break phase is shown at the same time, we decided
                    if (_time > task.time)
                    {
                        display_seconds = _time - task.time;
                        display_total = 0;
                        if (AppContext.conf.long_break && (index + 1) % AppContext.conf.long_break_after == 0)
                        {
                            display_total = AppContext.conf.long_break_time;
                        }
                        else if (AppContext.conf.short_break)
                        {
                            display_total = AppContext.conf.short_break_time;
                        }

                        timeleft += display_total;
                        seconds_to_display = (int)Math.Ceiling(timeleft);
                        HandleTimeoutPomodoro(ref seconds_to_display, (float)timeleft);
                        ShowSeconds(timeleft);
                    }
                    
                    // In the last five seconds of a phase, the ring switches to sweeping once per
                    // second: with 1497.4 of 1500 elapsed it draws 0.4 of 1.
                    float disp_ts = (float)display_total;
                    float disp_is = (float)display_seconds;
                    if (disp_ts - disp_is < 5)
                    {
                        disp_is = (float)display_seconds % 1;
                        disp_ts = 1;
                    }
                    UpdateCircle(disp_is, disp_ts, false);
                    ShowSeconds(timeleft);
                    break;
            }

            return true;
        }

        /// <summary>
        /// timeleft uses time_using, while the ring and Ready digits use time_set.
        /// </summary>
        private bool UpdateTimerCountDown()
        {
            double timeleft = AppContext.conf.time_using - _time;

            switch (MainWindow.current.timer_state)
            {
                case (int)TimerState.Ready:
                    // Without full-time animation, the ring shows only the partial minute, or
                    // partial hour, of the set time. A set time of 90 leaves about 30 of 60, a
                    // half-drained ring.
                    if (AppContext.conf.full_time_circle_animation)
                    {
                        UpdateCircle(0, 1, false);
                    }
                    else
                    {
                        float max = 60;
                        if (timeleft >= 3600) // More than an hour
                        {
                            max = 3600;
                        }
                        UpdateCircle((float)(max - ((AppContext.conf.time_set - 0.00001) % max)), max, false); // 0.00001 - lil trick for precise cases (time set == exactly 60 or 3600 sec - if need exactly full circle, before timer start)
                    }
                    ShowSeconds(AppContext.conf.time_set);
                    break;

                case (int)TimerState.Playing:
                case (int)TimerState.TimerPause:
                    if (AppContext.conf.full_time_circle_animation)
                    {
                        UpdateCircle((float)_time, (float)AppContext.conf.time_set, false);
                    }
                    else
                    {
                        // The ring drains once per minute, once per hour above an hour, and once
                        // per second in the last five seconds. With 125 seconds left it draws 55
                        // of 60.
                        float max = 60;
                        if (timeleft < 5)
                        {
                            max = 1;
                        }
                        else if (timeleft >= 3600) // More than an hour
                        {
                            max = 3600;
                        }

                        UpdateCircle((float)(max - timeleft % max), max, false);
                    }
                    ShowSeconds(timeleft);

                    // Handle Timeout
                    if (MainWindow.current.timer_state == (int)TimerState.Playing)
                    {
                        HandleTimeoutScreen(_time, AppContext.conf.time_set, _time > AppContext.conf.time_set);
                    }
                    // After zero, the watch icon pulses.
                    if (timeleft < 0)
                    {
                        HandleTimeoutIconBlink((float)timeleft);
                    }
                    break;
            }
            return true;
        }

        private bool UpdateTimerCountUp()
        {

            double timeleft = AppContext.conf.time_using - _time;

            switch (MainWindow.current.timer_state)
            {
                // Both options start from an empty ring.
                case (int)TimerState.Ready:
                    if (AppContext.conf.full_time_circle_animation)
                    {
                        UpdateCircle(0, 1, true);
                    }
                    else
                    {
                        UpdateCircle(0, 1, true);
                    }
                    
                    ShowSeconds(AppContext.conf.time_set);
                    break;

                case (int)TimerState.Playing:
                case (int)TimerState.TimerPause:
                    if (AppContext.conf.full_time_circle_animation)
                    {
                        UpdateCircle((float)_time, (float)AppContext.conf.time_set, true);
                    }
                    else
                    {
                        // The ring fills once per minute, once per hour after an hour has elapsed,
                        // and once per second when less than five seconds remain. With 75 seconds
                        // elapsed it draws 15 of 60.
                        float max = 60;
                        if (timeleft < 5)
                        {
                            max = 1;
                        }
                        else if (_time >= 3600)
                        {
                            max = 3600;
                        }

                        UpdateCircle((float)(_time % max), max, true);
                    }
                    ShowSeconds(_time);

                    // Handle Timeout
                    if (MainWindow.current.timer_state == (int)TimerState.Playing)
                    {
                        HandleTimeoutScreen(_time, AppContext.conf.time_set, _time > AppContext.conf.time_set);
                    }
                    if (timeleft < 0)
                    {
                        HandleTimeoutIconBlink((float)timeleft);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Elapsed time is measured from mw.start_time. The ring fills once per minute, and the
        /// digits show the floored seconds.
        /// </summary>
        private bool UpdateTimerStopWatch()
        {
            switch (MainWindow.current.timer_state)
            {
                case (int)TimerState.Ready:
                    UpdateCircle(0, 1, true);
                    ShowSeconds(0);
                    break;

                case (int)TimerState.Playing:
                case (int)TimerState.TimerPause:
                    double time_passed = (_time - MainWindow.current.start_time);
                    UpdateCircle((float)(time_passed % 60), 60, true);
                    time_passed = Math.Floor(time_passed);
                    ShowSeconds(time_passed);
                    break;
            }
            return true;
        }
    }
}
