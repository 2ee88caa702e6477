using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Classes.Config;
using Microsoft.Win32;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow current;

        public int timer_state = (int)TimerState.Ready;
        /// <summary>
        /// 0 when unset. TimerDisplay.ShowTimeout sets it to a moment 3 s ahead for auto restart,
        /// and the per-frame update restarts the count once that moment is reached.
        /// </summary>
        public double start_time = 0;
        public double transition_offset = 0;
        public bool[] taskCompleted = new bool[8];
        public float StrokeSize;
        public float StrokeOffset;

        public MediaPlayer notifySound;
        public MediaPlayer[] timeoutSounds;
        public SoundClip tickSound;

        /// <summary>
        /// Timestamp of the start of the run, moved forward by each pause so that paused time is
        /// left out of the elapsed time.
        /// </summary>
        private double run_start;
        private double pause_start;
        private double settings_closed_time;

        private static readonly Brush plain_background = new SolidColorBrush(Color.FromRgb(0x26, 0x26, 0x26));

        public MainWindow()
        {
            // TimerDisplay's constructor reads current while InitializeComponent builds it.
            current = this;
            InitializeComponent();

            AppContext.LoadFromFile();
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\LansaNia");
            string key = null;
            if (reg != null)
            {
                key = reg.GetValue("app_key") as string;
                reg.Close();
            }
            AppContext.IsPro = key != null && AppContext.ValidKey(key);

            notifySound = OpenSound("notify.wav");
            timeoutSounds = new MediaPlayer[] { OpenSound("timeout_0.wav"), OpenSound("timeout_1.wav"), OpenSound("timeout_2.wav"), OpenSound("timeout_3.wav"), OpenSound("timeout_4.wav") };
            tickSound = new SoundClip(SoundUri("tick.wav"));

            CompositionTarget.Rendering += UpdateFrame;
            TimerStop();
        }

        /// <summary>
        /// Seconds since year 1 as a double, so differences between two calls are in seconds.
        /// </summary>
        public static double Timestamp()
        {
            return DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerSecond;
        }

        private static Uri SoundUri(string name)
        {
            return new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", name));
        }

        private static MediaPlayer OpenSound(string name)
        {
            MediaPlayer player = new MediaPlayer();
            player.Open(SoundUri(name));
            return player;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AppContext.IsPro)
            {
                // The hint brings the main window back when its countdown is over and it closes.
                Hide();
                AppContext.ShowChildWindow(this, new RegisterHintWindow(), 1);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CompositionTarget.Rendering -= UpdateFrame;
            current = null;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeWindow(ActualWidth, ActualHeight);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Runs once per rendered frame: a playing timer shows the seconds since its run started,
        /// any other state is redrawn at the time it holds.
        /// </summary>
        private void UpdateFrame(object sender, EventArgs e)
        {
            if (timer_state == (int)TimerState.Playing)
            {
                timerDisplay.Time = Timestamp() - run_start;
            }
            else
            {
                timerDisplay.Time = timerDisplay.Time;
            }

            if (start_time > 0 && Timestamp() >= start_time)
            {
                TimerStop();
                TimerPlay();
            }
        }

        public void TimerPlay()
        {
            double now = Timestamp();
            if (timer_state == (int)TimerState.TimerPause)
            {
                run_start += now - pause_start;
            }
            else
            {
                if (timer_state == (int)TimerState.PomodoroBreakFinished)
                {
                    AppContext.pomodoro_task++;
                    timerDisplay.sound_timeout_played = false;
                    timerDisplay.changed_red = false;
                    timerDisplay.changed_yellow = false;
                    PomodoroUpdateBackground(true);
                }
                run_start = now;
            }

            timer_state = (int)TimerState.Playing;
            btn_play.Visibility = Visibility.Hidden;
            btn_pause.Visibility = Visibility.Visible;
            btn_stop.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Brings the timer back to Ready with nothing elapsed, in the current look and mode.
        /// </summary>
        public void TimerStop()
        {
            timer_state = (int)TimerState.Ready;
            start_time = 0;
            timerDisplay.Time = 0;

            timerDisplay.sound_timeout_played = false;
            timerDisplay.changed_red = false;
            timerDisplay.changed_yellow = false;
            timerDisplay.BlinkStop();
            timerDisplay.Foreground = new SolidColorBrush(Colors.White);
            timerDisplay.Opacity = 1;
            timerDisplay.Visibility = Visibility.Visible;

            the_pathA.Visibility = Visibility.Visible;
            the_pathB.Visibility = Visibility.Visible;
            timeoutScreen.Visibility = Visibility.Hidden;
            timeoutBG.Visibility = Visibility.Hidden;
            timeoutWatchIcon.Visibility = Visibility.Hidden;
            timeoutPomodoroIcon.Visibility = Visibility.Hidden;
            vb_Timeout_Small.Visibility = Visibility.Hidden;

            btn_play.Visibility = Visibility.Visible;
            btn_pause.Visibility = Visibility.Hidden;
            btn_stop.Visibility = Visibility.Hidden;

            if (AppContext.IsPomodoro)
            {
                AppContext.pomodoro_task = 0;
                Array.Clear(taskCompleted, 0, taskCompleted.Length);
            }
            AdjustPomodoro();
            ResizeWindow(ActualWidth, ActualHeight);
            timerDisplay.second_to_display_last = -10000;
        }

        public void RunPomodoro()
        {
            AppContext.IsPomodoro = true;
            TimerStop();
        }

        /// <summary>
        /// In pomodoro mode the window grows by the task header, which takes the top 21 % of its
        /// height, so the ring below keeps its square.
        /// </summary>
        public void AdjustPomodoro()
        {
            Height = AppContext.IsPomodoro ? Width / 0.79 : Width;
            pomodoro_taskname_holder.Height = 0.21 * Height;
            pomodoro_taskname_holder.Visibility = AppContext.IsPomodoro ? Visibility.Visible : Visibility.Collapsed;

            if (AppContext.IsPomodoro)
            {
                UpdateTasksDots();
                timerDisplay.UpdateTaskName();
                UpdateTaskNameSize();
                PomodoroUpdateBackground(!taskCompleted[AppContext.pomodoro_task]);
            }
            else
            {
                main_border.Background = plain_background;
            }
        }

        public void UpdateTasksDots()
        {
            pomodoro_dots.Children.Clear();
            for (int n = 0; n < AppContext.conf.TasksCount(); n++)
            {
                pomodoro_dots.Children.Add(new Ellipse
                {
                    Width = 8,
                    Height = 8,
                    Margin = new Thickness(3, 0, 3, 0),
                    Stroke = Brushes.White,
                    Fill = taskCompleted[n] ? Brushes.White : Brushes.Transparent
                });
            }
        }

        /// <summary>
        /// work is true for a work phase and false for a break; black and white keeps the plain
        /// background for both.
        /// </summary>
        public void PomodoroUpdateBackground(bool work)
        {
            if (AppContext.conf.black_white)
            {
                main_border.Background = plain_background;
            }
            else
            {
                main_border.Background = new SolidColorBrush(work ? Color.FromRgb(0x4A, 0x1E, 0x1B) : Color.FromRgb(0x1F, 0x3A, 0x17));
            }
        }

        /// <summary>
        /// Starts from 40 % of the header height and shrinks the font until the name fits 80 % of
        /// the window's width.
        /// </summary>
        public void UpdateTaskNameSize()
        {
            double size = pomodoro_taskname_holder.Height * 0.4;
            pomodoro_taskname.FontSize = size;
            pomodoro_taskname.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double name_width = pomodoro_taskname.DesiredSize.Width;
            if (name_width > Width * 0.8)
            {
                pomodoro_taskname.FontSize = size * Width * 0.8 / name_width;
            }
        }

        /// <summary>
        /// Lays out the ring and the digits for the given window size in the current look, then
        /// redraws the timer.
        /// </summary>
        public void ResizeWindow(double width, double height)
        {
            StrokeSize = (float)(width * (AppContext.conf.timer_style == 0 ? 0.02 : 0.05));
            StrokeOffset = (float)(width * 0.01);
            the_pathA.StrokeThickness = StrokeSize;
            the_pathB.StrokeThickness = StrokeSize;
            the_pathA.Stroke = AppContext.conf.black_white ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x5A, 0xD4, 0x27));
            timerDisplay.Margin = new Thickness(width * 0.15);

            timerDisplay.SetScreenSize(width, height);
            timerDisplay.Time = timerDisplay.Time;
        }

        public void CloseSettingsWindow()
        {
            SettingsWindow settings = SettingsWindow.current;
            if (settings != null)
            {
                AppContext.CloseChildren(settings);
                AppContext.CloseChild(settings);
            }
        }

        /// <summary>
        /// Opens the settings menu, or closes it on a second press. A press on this window first
        /// deactivates an open menu, which then closes itself; a press within half a second of
        /// that close is the second press and leaves it closed.
        /// </summary>
        private void btn_menu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (SettingsWindow.current == null && Timestamp() - settings_closed_time > 0.5)
            {
                SettingsWindow settings = new SettingsWindow();
                settings.Closed += (s, a) => settings_closed_time = Timestamp();
                AppContext.ShowChildWindow(this, settings, 2);
            }
            else
            {
                CloseSettingsWindow();
            }
        }

        private void btn_play_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            TimerPlay();
        }

        private void btn_pause_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            pause_start = Timestamp();
            timer_state = (int)TimerState.TimerPause;
            btn_pause.Visibility = Visibility.Hidden;
            btn_play.Visibility = Visibility.Visible;
            btn_stop.Visibility = Visibility.Visible;
        }

        private void btn_stop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            TimerStop();
        }

        /// <summary>
        /// After a timeout and on the pomodoro finish screen all three buttons are hidden, and a
        /// click on the screen stops the timer. With extended time the buttons stay and the click
        /// only drags the window.
        /// </summary>
        private void timeoutScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (btn_stop.Visibility != Visibility.Visible)
            {
                TimerStop();
            }
        }
    }
}
