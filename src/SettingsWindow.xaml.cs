/*
 * Implements the settings panel as a child window that opens the other option windows, toggles
 * Pomodoro mode and shows the upgrade and licence entries. The last created instance is kept in
 * the static current field, and Window_Closed clears it. Each menu row has a touch handler and a
 * mouse handler that route to the same helper. Most helpers check the target window's static
 * current field, close any open children through AppContext, and open the target only when it was
 * not already open. While Pomodoro mode is on, the timer-related rows are dimmed, and clicking
 * them shows a warning instead of opening their window. A per-frame handler on
 * CompositionTarget.Rendering blinks the activation border until the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Static handle to the most recently constructed settings window; other code can test it
        /// against null to see whether settings are open.
        /// </summary>
        public static SettingsWindow current;
        /// <summary>
        /// Last blink step that UpdateScreen acted on, so the border brush is replaced only when
        /// the step changes and not on every rendered frame.
        /// </summary>
        long last_sec;
        /// <summary>
        /// Set once closing begins, so Window_Deactivated does not ask AppContext to close a window
        /// that is already closing.
        /// </summary>
        bool ignore_deactivate = false;

        public SettingsWindow()
        {
            InitializeComponent();
            // Registered before the first refresh so current is valid during the rest of
            // construction.
            current = this;
            RefreshView(AppContext.IsPomodoro);
            // Starts the blinking border hidden; UpdateScreen takes over from the first frame
            // whose step differs from last_sec.
            activate_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
            // CompositionTarget.Rendering is a static event, so this subscription keeps the window
            // referenced until Window_Closed removes it.
            CompositionTarget.Rendering += UpdateScreen;
        }

        /// <summary>
        /// Syncs the Pomodoro row with AppContext.IsPomodoro: exactly one of the two switch images
        /// is visible, and the icon is at full opacity and coloured when the mode is on, or half
        /// opacity and white when it is off.
        /// </summary>
        public void RefreshPomodoro()
        {
            if (AppContext.IsPomodoro)
            {
                img_switch_off.Visibility = System.Windows.Visibility.Hidden;
                img_switch_on.Visibility = System.Windows.Visibility.Visible;
                icon_pomodoro.Opacity = 1.0f;
                icon_pomodoro_0.Fill = new SolidColorBrush(Color.FromRgb(0xF7, 0x3B, 0x2E));
                icon_pomodoro_1.Fill = new SolidColorBrush(Color.FromRgb(0x5A, 0xD4, 0x27));
            }
            else
            {
                img_switch_on.Visibility = System.Windows.Visibility.Hidden;
                img_switch_off.Visibility = System.Windows.Visibility.Visible;
                icon_pomodoro.Opacity = 0.5f;
                icon_pomodoro_0.Fill = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
                icon_pomodoro_1.Fill = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
        }

        /// <summary>
        /// Runs once per rendered frame and blinks the activation border by the parity of a scaled
        /// timestamp. For example, a timestamp of 1.6 scales to 2.0, giving t = 2 (even), so the
        /// border turns transparent. A timestamp of 2.4 scales to 3.0, giving t = 3 (odd), so it
        /// turns white. The step therefore changes every 0.8 timestamp units.
        /// </summary>
        private void UpdateScreen(object sender, EventArgs e)
        {
            long t = (long)Math.Round(MainWindow.Timestamp() * 1.25f);
            if (last_sec != t)
            {
                if (t % 2 == 0)
                {
                    activate_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                else
                {
                    activate_border.BorderBrush = new SolidColorBrush(Colors.White);
                }
                last_sec = t;
            }
        }

        /// <summary>
        /// Hover highlight for a menu row. The cast and the Children indexing require each sender
        /// to be a StackPanel whose second child is a TextBlock.
        /// </summary>
        private void ButtonMouseEnter(object sender, MouseEventArgs e)
        {
            StackPanel s_button = (StackPanel)sender;
            if(AppContext.IsPomodoro)
            {
                // These four rows are dimmed in Pomodoro mode by RefreshView, so they get no hover
                // highlight and still look disabled.
                if (s_button == settings_set_time || s_button == settings_sound || s_button == settings_display || s_button == settings_functions)
                {
                    return;
                }
            }
            s_button.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x41, 0x41, 0x41));
            s_button.Children[0].Opacity = 1.0f;
            ((TextBlock)s_button.Children[1]).Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xE4, 0xE4, 0xE4));
        }

        /// <summary>
        /// Restores the normal row look. The Pomodoro icon keeps full opacity while the mode is on,
        /// so leaving the row does not undo what RefreshPomodoro set.
        /// </summary>
        private void ButtonMouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel s_button = (StackPanel)sender;
            s_button.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x26, 0x26, 0x26));
            if (s_button == settings_pomodoro)
            {
                s_button.Children[0].Opacity = AppContext.IsPomodoro?1.0f:0.5f;
            }
            else
            {
                s_button.Children[0].Opacity = 0.5f;
            }
            ((TextBlock)s_button.Children[1]).Foreground = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// In Pomodoro mode, the Pomodoro window opens together with settings unless it is already
        /// open, in which case open children are only closed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppContext.IsPomodoro)
            {
                if (PomodoroWindow.current == null)
                {
                    AppContext.CloseChildren(this);
                    AppContext.ShowChildWindow(this, new PomodoroWindow(), 2, false, false);
                }
                else
                {
                    AppContext.CloseChildren(this);
                }
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each activation refreshes both the switch and the layout, so changes made in child
        /// windows, such as activating a licence or leaving Pomodoro mode, show up when focus
        /// returns here.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            RefreshPomodoro();
            RefreshView(AppContext.IsPro);
            if (current != null)
            {
                current.IsEnabled = true;
            }
        }

        /// <summary>
        /// The layout is built from AppContext.IsPro and AppContext.IsPomodoro as read at call
        /// time. Non-Pro users see the sound Pro badge and the unlock row, and the window is 34
        /// units taller (368 instead of 334) to fit that row.
        /// </summary>
        public void RefreshView(bool IsPro)
        {
            settings_pomodoro.Visibility = System.Windows.Visibility.Visible;
            separator_pomodoro.Visibility = System.Windows.Visibility.Visible;
            sounds_pro_icon.Visibility = (AppContext.IsPro?System.Windows.Visibility.Collapsed:System.Windows.Visibility.Visible);
            settings_unlock.Visibility = (AppContext.IsPro ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            this.Height = (AppContext.IsPro ? 334 : 368);
            // In Pomodoro mode the timer-related rows fade to 0.36 opacity. They stay clickable,
            // but their helpers redirect to ShowPomodoroWarning.
            double op = (AppContext.IsPomodoro ? 0.36 : 1.00);
            settings_functions.Opacity = op;
            settings_set_time.Opacity = op;
            settings_display.Opacity = op;
            settings_sound.Opacity = op;
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press that includes the left button starts the quit prompt; touch always
            // does.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ExitApp();
            }
        }

        private void StackPanel_TouchDown(object sender, TouchEventArgs e)
        {
            ExitApp();
        }

        private void ExitApp()
        {
            // Toggle pattern used by every row: if the target window is not open, close other
            // children and open it; otherwise only CloseChildren runs, so a second press never
            // opens a second copy.
            if (QuitWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new QuitWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
        }

        private void AboutApp()
        {
            if (AboutWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new AboutWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
        }

        private void btn_about_TouchDown(object sender, TouchEventArgs e)
        {
            AboutApp();
        }

        private void btn_about_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AboutApp();
        }

        private void settings_reset_TouchDown(object sender, TouchEventArgs e)
        {
            if (ResetWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new ResetWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
        }

        private void settings_reset_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ResetWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new ResetWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
        }

        /// <summary>
        /// Opening the timer editor is blocked while Pomodoro mode is on; the user gets the
        /// exit-Pomodoro prompt instead.
        /// </summary>
        private void ShowSetTime()
        {
            if (AppContext.IsPomodoro)
            {
                ShowPomodoroWarning();
            }
            else
            {
                if (SetTimerWindow.current == null)
                {
                    AppContext.CloseChildren(this);
                    AppContext.ShowChildWindow(this, new SetTimerWindow(), 2, false, false);
                }
                else
                {
                    AppContext.CloseChildren(this);
                }
            }
        }

        private void settings_set_time_TouchDown(object sender, TouchEventArgs e)
        {
            ShowSetTime();
        }

        private void settings_set_time_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowSetTime();
        }

        private void ShowFunctions()
        {
            if (AppContext.IsPomodoro)
            {
                ShowPomodoroWarning();
            }
            else
            {
                if (FunctionsWindow.current == null)
                {
                    AppContext.CloseChildren(this);
                    AppContext.ShowChildWindow(this, new FunctionsWindow(), 2, false, false);
                }
                else
                {
                    AppContext.CloseChildren(this);
                }
            }
        }

        private void settings_functions_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowFunctions();
        }

        private void settings_functions_TouchDown(object sender, TouchEventArgs e)
        {
            ShowFunctions();
        }

        private void ShowDisplay()
        {
            if (AppContext.IsPomodoro)
            {
                ShowPomodoroWarning();
            }
            else
            {
                if (DesignWindow.current == null)
                {
                    AppContext.CloseChildren(this);
                    AppContext.ShowChildWindow(this, new DesignWindow(), 2, false, false);
                }
                else
                {
                    AppContext.CloseChildren(this);
                }
            }
        }

        private void settings_display_TouchDown(object sender, TouchEventArgs e)
        {
            ShowDisplay();
        }

        private void settings_display_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowDisplay();
        }

        private void ShowSound()
        {
            if (AppContext.IsPomodoro)
            {
                ShowPomodoroWarning();
            }
            else
            {
                // Pro and free users have separate sound windows, so the open check looks at the
                // one that matches the current licence state. It is evaluated before CloseChildren
                // runs, so it reflects what was open at the moment of the press.
                bool show = (AppContext.IsPro && SoundWindowPro.current == null) || (!AppContext.IsPro && SoundWindowFree.current == null);
                AppContext.CloseChildren(this);

                if (show)
                {
                    if (AppContext.IsPro)
                    {
                        AppContext.ShowChildWindow(this, new SoundWindowPro(), 2, false, false);
                    }
                    else
                    {
                        AppContext.ShowChildWindow(this, new SoundWindowFree(), 2, false, false);
                    }
                }
            }
        }

        private void settings_sound_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowSound();
        }

        private void settings_sound_TouchDown(object sender, TouchEventArgs e)
        {
            ShowSound();
        }

        private void settings_pomodoro_TouchDown(object sender, TouchEventArgs e)
        {
            if (PomodoroWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new PomodoroWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
        }

        private void link_activate_TouchDown(object sender, TouchEventArgs e)
        {
            if (EnterLicenceWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new EnterLicenceWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
            // Marks the routed event handled so it does not bubble on to handlers on enclosing
            // elements.
            e.Handled = true;
        }

        private void link_activate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EnterLicenceWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new EnterLicenceWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
            e.Handled = true;
        }

        private void link_activate_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).Opacity = 1.0f;
        }

        private void link_activate_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).Opacity = 0.5f;
        }

        private void settings_unlock_TouchDown(object sender, TouchEventArgs e)
        {
            AppContext.OpenLink(AppContext.UpgradeLink);
        }

        private void settings_unlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppContext.OpenLink(AppContext.UpgradeLink);
        }

        /// <summary>
        /// Escape closes settings through AppContext rather than by calling Close directly.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AppContext.CloseChild(this);
            }
        }

        /// <summary>
        /// Clearing current and detaching the Rendering handler stop the blink from running on a
        /// closed window and release the static reference to it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            SettingsWindow.current = null;
            CompositionTarget.Rendering -= UpdateScreen;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Tracks whether the pointer is inside the window; it is only written here, on enter and
        /// leave.
        /// </summary>
        public bool mouse_in = false;
        /// <summary>
        /// The off switch turns Pomodoro mode on. If the first task is disabled, it opens the
        /// Pomodoro window for configuration and leaves the mode off.
        /// </summary>
        private void img_switch_off_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled first so the click does not also reach handlers on enclosing
            // elements.
            e.Handled = true;
            if (!AppContext.conf.tasks[0].enabled)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new PomodoroWindow(), 2, false, false);
            }
            else
            {
                // Order matters: the running timer is stopped before the Pomodoro run starts, and
                // the flag is set before the refreshes, which read it.
                MainWindow.current.TimerStop();
                MainWindow.current.RunPomodoro();
                AppContext.IsPomodoro = true;
                RefreshPomodoro();
                RefreshView(AppContext.IsPomodoro);
            }
        }

        /// <summary>
        /// Leaving Pomodoro mode stops the timer, clears the flag, resets pomodoro_task to -1, lets
        /// MainWindow adjust to the change, and stops the timer again after that adjustment before
        /// the view is refreshed.
        /// </summary>
        private void img_switch_on_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.current.TimerStop();
            AppContext.IsPomodoro = false;
            AppContext.pomodoro_task = -1;
            MainWindow.current.AdjustPomodoro();
            MainWindow.current.TimerStop();
            RefreshPomodoro();
            RefreshView(AppContext.IsPomodoro);

            e.Handled = true;
        }

        private void settings_pomodoro_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PomodoroWindow.current == null)
            {
                AppContext.CloseChildren(this);
                AppContext.ShowChildWindow(this, new PomodoroWindow(), 2, false, false);
            }
            else
            {
                AppContext.CloseChildren(this);
            }
        }

        /// <summary>
        /// Clicking outside settings closes it, but only when none of the listed child windows is
        /// open (focus moving to a child also deactivates this window) and the window is not
        /// already closing.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!ignore_deactivate && SetTimerWindow.current == null && AboutWindow.current == null && DesignWindow.current == null && EnterLicenceWindow.current == null &&
                FunctionsWindow.current == null && PomodoroWindow.current == null && QuitWindow.current == null && SoundWindowFree.current == null &&
                SoundWindowPro.current == null && NotificationsWindow.current == null && ResetWindow.current == null)
            {
                AppContext.CloseChild(this);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing triggers a deactivation of its own; this flag keeps that event from
            // requesting a second close.
            ignore_deactivate = true;
        }

        /// <summary>
        /// Reuses the quit dialog as a confirmation to leave Pomodoro mode. Unlike the row helpers,
        /// it opens without calling CloseChildren first.
        /// </summary>
        private void ShowPomodoroWarning()
        {
            QuitWindow q = new QuitWindow();
            q._msg = "Pomodoro mode activated.";
            q._msg_2 = "Exit Pomodoro mode?";
            q.pomodoro_disable = true;
            AppContext.ShowChildWindow(this, q, 2, false, false);
        }

        /// <summary>
        /// While the pointer is over the off switch, the surrounding Pomodoro row drops its hover
        /// highlight and shows the resting colours. The dot on the switch lights up white instead.
        /// </summary>
        private void img_switch_off_MouseEnter(object sender, MouseEventArgs e)
        {
            btn_off_dot.Fill = new SolidColorBrush(Colors.White);
            StackPanel s_button = settings_pomodoro;
            s_button.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x26, 0x26, 0x26));
            s_button.Children[0].Opacity = AppContext.IsPomodoro ? 1.0f : 0.5f;
            ((TextBlock)s_button.Children[1]).Foreground = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Moving off the switch puts the pointer back on the Pomodoro row, so the row's hover
        /// highlight is restored and the dot returns to grey.
        /// </summary>
        private void img_switch_off_MouseLeave(object sender, MouseEventArgs e)
        {
            btn_off_dot.Fill = new SolidColorBrush(Color.FromRgb(0x92, 0x92, 0x92));
            StackPanel s_button = settings_pomodoro;
            s_button.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x41, 0x41, 0x41));
            s_button.Children[0].Opacity = 1.0f;
            ((TextBlock)s_button.Children[1]).Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xE4, 0xE4, 0xE4));
        }

        /// <summary>
        /// The on switch removes the row highlight in the same way, but keeps the icon at full
        /// opacity because the mode is on.
        /// </summary>
        private void img_switch_on_MouseEnter(object sender, MouseEventArgs e)
        {
            StackPanel s_button = settings_pomodoro;
            s_button.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x26, 0x26, 0x26));
            s_button.Children[0].Opacity = 1.0f;
            ((TextBlock)s_button.Children[1]).Foreground = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Restores the row's hover highlight when the pointer moves from the on switch back onto
        /// the row.
        /// </summary>
        private void img_switch_on_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel s_button = settings_pomodoro;
            s_button.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x41, 0x41, 0x41));
            s_button.Children[0].Opacity = 1.0f;
            ((TextBlock)s_button.Children[1]).Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xE4, 0xE4, 0xE4));
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            mouse_in = true;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            mouse_in = false;
        }
    }
}
