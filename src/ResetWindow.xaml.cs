/*
 * Confirmation window for resetting the app: on confirm it replaces the shared configuration with
 * defaults, saves it, leaves pomodoro mode and stops the timer. While open it is reachable through
 * the static current field. Closing by button or Escape first sets the shared ignore_deactivate
 * flag, so the next Deactivated event skips its close logic.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System;

namespace ProductivityTimer
{
    public partial class ResetWindow : Window
    {
        /// <summary>
        /// Set by the constructor and cleared in Window_Closing, so other windows can check whether
        /// this one is open.
        /// </summary>
        public static ResetWindow current;

        #region Window

        public ResetWindow()
        {
            InitializeComponent();
            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            current = null;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (AppContext.ignore_deactivate)
            {
                // One-shot flag: clearing it here means only a single deactivation is skipped.
                AppContext.ignore_deactivate = false;
                return;
            }

            AppContext.CloseChild(this);

            // If focus moved elsewhere, the settings window stays only when the mouse is over it.
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                    SettingsWindow.current.Activate();
                else
                    MainWindow.current.CloseSettingsWindow();
            }
        }

        #endregion

        #region Functions

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            ResetAll();

            AppContext.CloseChild(this);
            MainWindow.current.CloseSettingsWindow();
        }

        public static void ResetAll()
        {
            AppContext.conf = new AppConfiguration();
            AppContext.conf.SaveToFileAsync("");

            AppContext.IsPomodoro = false;
            // -1 means no pomodoro task is selected.
            AppContext.pomodoro_task = -1;
            MainWindow.current.TimerStop();
        }

        #endregion
    }
}
