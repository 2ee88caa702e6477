/*
 * Hint window that blocks dismissal for a countdown and then offers a close button, an Escape
 * shortcut and an upgrade link. Each of these exits closes the window and shows the main window
 * centred over it. The countdown runs on CompositionTarget.Rendering, a per-frame event, which the
 * window subscribes to in its constructor and unsubscribes from on Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for RegisterHintWindow.xaml
    /// </summary>
    public partial class RegisterHintWindow : Window
    {
        bool start = false;
        long ts_last;
        /// <summary>
        /// Starts at 6 while the label shows 5, because the first tick after loading drops the
        /// count to 5; the close button appears when it reaches 0.
        /// </summary>
        int countdown = 6;

        public RegisterHintWindow()
        {
            InitializeComponent();

            System.Windows.Media.CompositionTarget.Rendering += dispatcherTimer_Tick;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape is accepted only after the countdown has finished, matching when the close
            // button appears.
            if (e.Key == Key.Escape && countdown < 1)
            {
                AppContext.CloseChild(this);
                ShowMainWindow();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btn_close.Visibility = Visibility.Hidden;
            lbl_countdown.Visibility = Visibility.Visible;
            lbl_countdown.Text =  "5";
            start = true;
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!start)
                return;

            // The cast truncates to whole seconds, so a frame only counts a tick when the second
            // changes and frames within the same second return early.
            long ts_n = (long)MainWindow.Timestamp();
            if (ts_n == ts_last)
                return;
            // Counts 5, 4, 3, 2, 1, then the tick taken at 1 drops the count to 0, swaps the label
            // for the close button and stops ticking.
            if (countdown > 1)
            {
                countdown--;
                lbl_countdown.Text = countdown.ToString();
            }
            else
            {
                countdown--;
                lbl_countdown.Visibility = Visibility.Hidden;
                btn_close.Visibility = Visibility.Visible;
                start = false;
            }
            ts_last = ts_n;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Rendering is a static event, so the handler must be removed or it would keep firing
            // after the window closes.
            System.Windows.Media.CompositionTarget.Rendering -= dispatcherTimer_Tick;
        }

        private void ShowMainWindow()
        {
            var main_wnd = MainWindow.current;
            // Centres the main window over this one, then lifts it by 7% of its height; for
            // example, Top 100, hint height 200 and main height 400 give 100 - 100 - 28 = -28.
            main_wnd.Top = this.Top + (main_wnd.Height - this.Height) * -0.5;
            main_wnd.Left = this.Left + (main_wnd.Width - this.Width) * -0.5;
            main_wnd.Top -= main_wnd.Height * 0.07;
            main_wnd.Visibility = Visibility.Visible;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.CloseChild(this);
            ShowMainWindow();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AppContext.OpenLink(AppContext.UpgradeLink);
            AppContext.CloseChild(this);
            ShowMainWindow();
        }
    }
}
