/*
 * Confirmation dialog that either quits the application or, when pomodoro_disable is set, turns
 * pomodoro mode off and refreshes the main and settings windows. The static current field points
 * to the open instance while it is alive and is cleared on Closing. The two message strings must
 * be assigned before the window loads, because Loaded copies them into the text blocks. Losing
 * focus closes the dialog unless the shared ignore_deactivate flag is set, and that flag is
 * consumed on the first deactivation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for QuitWindow.xaml
    /// </summary>
    public partial class QuitWindow : Window
    {
        public static QuitWindow current;
        public string _msg = "Exit the app?";
        public string _msg_2 = "";

        /// <summary>
        /// When true, Yes resets the pomodoro state and keeps the app running instead of shutting
        /// it down.
        /// </summary>
        public bool pomodoro_disable = false;
        private bool closing = false;

        public QuitWindow()
        {
            InitializeComponent();
            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            AppContext.CloseChild(this);
        }

        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            if (pomodoro_disable)
            {
                MainWindow.current.TimerStop();
                AppContext.IsPomodoro = false;
                // -1 clears the selected pomodoro task.
                AppContext.pomodoro_task = -1;
                MainWindow.current.AdjustPomodoro();
                MainWindow.current.TimerStop();
                AppContext.IsPomodoro = false;
                SettingsWindow.current.RefreshView(false);
                SettingsWindow.current.RefreshPomodoro();
                AppContext.CloseChild(this);
            }
            else
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Sets the flag so the deactivation that comes with closing skips its
                // settings-window handling once.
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
            closing = true;
            current = null;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The flag is one-shot: it is cleared here so later focus loss closes the dialog as
            // usual.
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }

            if (closing)
                return;

            AppContext.CloseChild(this);

            // After an automatic close, the settings window keeps focus if the pointer is over it
            // and is closed otherwise.
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                    SettingsWindow.current.Activate();
                else
                    MainWindow.current.CloseSettingsWindow();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            msg.Text = _msg;
            msg_2.Text = _msg_2;
        }
    }
}
