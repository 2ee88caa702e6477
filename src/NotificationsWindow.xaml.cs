/*
 * Lets the user pick at which points before a countdown ends an alert sound plays, editing one of
 * two stored NotificationSettings objects chosen by the is_pomodoro flag. On initialization
 * LoadProperties copies the stored values into the public fields and then into the option
 * controls. Confirm reads the controls back into the fields and the stored object, then saves the
 * configuration. Cancel, Escape and outside clicks discard the form. Every closing path turns the
 * master notification sound off if the stored object ends up with no alert point. The static
 * current and the shared AppContext.ignore_deactivate flag link this window to the sound, settings
 * and main windows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for NotificationsWindow.xaml
    /// </summary>
    public partial class NotificationsWindow : Window
    {
        /// <summary>
        /// Points at the open instance from the constructor until Window_Closing resets it to null.
        /// </summary>
        public static NotificationsWindow current;
        public bool on_last_5, on_30_seconds, on_1_minute, on_5_minute;
        public bool custom_0;
        public int custom_0_time;
        public bool custom_1;
        public int custom_1_time;
        public bool custom_2;
        public int custom_2_time;
        public bool extra;
        /// <summary>
        /// Stored settings object that this dialog reads on open and writes on confirm. It is
        /// picked once in the constructor, before InitializeComponent, so it is set before
        /// Window_Initialized calls LoadProperties.
        /// </summary>
        private NotificationSettings sample;
        public NotificationsWindow(bool is_pomodoro)
        {
            sample = is_pomodoro ? AppContext.conf.not_settings_pomodoro: AppContext.conf.not_settings_main;
            InitializeComponent();
            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
        /// <summary>
        /// Set only by confirm. Window_Deactivated reads it to decide whether the settings window
        /// is closed along with this one.
        /// </summary>
        private bool accepted = false;
        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            // The form is copied in two stages: controls into the public fields, then fields into
            // sample. The custom times come from the time inputs as seconds.
            accepted = true;
            this.on_last_5 = option_on_last_5.Checked;
            this.on_30_seconds = option_on_30_seconds.Checked;
            this.on_1_minute = option_on_1_minute.Checked;
            this.on_5_minute = option_on_5_minute.Checked;
            this.custom_0 = option_custom_0.Checked;
            this.custom_1 = option_custom_1.Checked;
            this.custom_2 = option_custom_2.Checked;
            this.custom_0_time = it_custom_0_time.Seconds();
            this.custom_1_time = it_custom_1_time.Seconds();
            this.custom_2_time = it_custom_2_time.Seconds();
            this.extra = option_extra.Checked;
            this.sample.on_last_5 = this.on_last_5;
            this.sample.on_30_seconds = this.on_30_seconds;
            this.sample.on_1_minute = this.on_1_minute;
            this.sample.on_5_minute = this.on_5_minute;
            this.sample.custom_0 = this.custom_0;
            this.sample.custom_0_time = this.custom_0_time;
            this.sample.custom_1 = this.custom_1;
            this.sample.custom_1_time = this.custom_1_time;
            this.sample.custom_2 = this.custom_2;
            this.sample.custom_2_time = this.custom_2_time;
            this.sample.extra = this.extra;
            // Raised before CloseChild, so the Deactivated event caused by this close is consumed
            // by the flag check in Window_Deactivated instead of running the outside-click logic.
            AppContext.ignore_deactivate = true;
            // With all eight options unchecked no alert can ever fire, so the master notification
            // sound and its checkbox in SoundWindowPro are switched off to match.
            if (!this.on_last_5 && !this.on_30_seconds && !this.on_1_minute && !this.on_5_minute && !this.custom_0 && !this.custom_1 && !this.custom_2 && !this.extra)
            {
                AppContext.conf.notification_sound = false;
                SoundWindowPro.current.option_notifications.Checked = false;
            }
            // Saves the configuration before the window closes.
            AppContext.conf.SaveToFileAsync();
            AppContext.CloseChild(this);
        }
        private void LoadProperties() 
        {
            this.on_last_5 = this.sample.on_last_5;
            this.on_30_seconds = this.sample.on_30_seconds;
            this.on_1_minute = this.sample.on_1_minute;
            this.on_5_minute = this.sample.on_5_minute;
            this.custom_0 = this.sample.custom_0;
            this.custom_0_time = this.sample.custom_0_time;
            this.custom_1 = this.sample.custom_1;
            this.custom_1_time = this.sample.custom_1_time;
            this.custom_2 = this.sample.custom_2;
            this.custom_2_time = this.sample.custom_2_time;
            this.extra = this.sample.extra;

            // Unchecks all eight options before the stored values are applied.
            foreach (var it in new List<PickOption>() { option_custom_0, option_custom_1, option_custom_2,
                                option_extra, option_on_1_minute, option_on_30_seconds, option_on_5_minute,
                                option_on_last_5 }) 
            {
                it.Checked = false;
            }

            this.option_on_last_5.Checked = this.on_last_5;
            this.option_on_30_seconds.Checked = this.on_30_seconds;
            this.option_on_1_minute.Checked = this.on_1_minute;
            this.option_on_5_minute.Checked = this.on_5_minute;
            this.option_custom_0.Checked = this.custom_0;
            this.option_custom_1.Checked = this.custom_1;
            this.option_custom_2.Checked = this.custom_2;
            this.option_extra.Checked = this.extra;
            this.it_custom_0_time.SetTime(this.custom_0_time);
            this.it_custom_1_time.SetTime(this.custom_1_time);
            this.it_custom_2_time.SetTime(this.custom_2_time);
            // Each custom time input is editable only while its option is checked.
            // custom_ValueChanged keeps this in step afterwards.
            this.it_custom_0_time.IsEnabled = this.option_custom_0.Checked;
            this.it_custom_1_time.IsEnabled = this.option_custom_1.Checked;
            this.it_custom_2_time.IsEnabled = this.option_custom_2.Checked;
        }
        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadProperties();
        }

        /// <summary>
        /// Handles the three custom options. It enables or disables the matching time input and,
        /// when the option becomes checked, replays the notification sound from the start as a
        /// preview.
        /// </summary>
        private void custom_ValueChanged(object sender, EventArgs e)
        {
            PickOption sender_option = (PickOption)sender;
            if (option_custom_0 == sender_option)
                this.it_custom_0_time.IsEnabled = sender_option.Checked;
            if (option_custom_1 == sender_option)
                this.it_custom_1_time.IsEnabled = sender_option.Checked;
            if (option_custom_2 == sender_option)
                this.it_custom_2_time.IsEnabled = sender_option.Checked;
            if (sender_option.Checked)
            {
                // The position is rewound first, so a sound that already played once starts again
                // from the beginning.
                MainWindow.current.notifySound.Position = new TimeSpan(0);
                MainWindow.current.notifySound.Play();
            }
        }
        /// <summary>
        /// Cancel path: the form values are discarded. If the stored settings that this dialog
        /// edits have no alert point, the master sound is switched off.
        /// </summary>
        private void CheckClose() 
        {
            if (!this.sample.on_last_5 && !this.sample.on_30_seconds && !this.sample.on_1_minute && !this.sample.on_5_minute && !this.sample.custom_0 && !this.sample.custom_1 && !this.sample.custom_2 && !this.sample.extra)
            {
                AppContext.conf.notification_sound = false;
                SoundWindowPro.current.option_notifications.Checked = false;
            }
        }
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CheckClose();
                // Consumes the deactivation raised by this close, the same way as on confirm.
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            CheckClose();
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        /// <summary>
        /// Handles the fixed alert points. When one becomes checked, the notification sound plays
        /// from the start as a preview.
        /// </summary>
        private void option_ValueChanged(object sender, EventArgs e)
        {
            PickOption sender_option = (PickOption)sender;
            if (sender_option.Checked)
            {
                MainWindow.current.notifySound.Position = new TimeSpan(0);
                MainWindow.current.notifySound.Play();
            }
        }

        /// <summary>
        /// Runs when focus leaves the window. A pending ignore_deactivate is cleared once and the
        /// window stays open. Otherwise focus went elsewhere, so the window closes. If the pointer
        /// is over the settings window, that window is reactivated; if the user never confirmed,
        /// the settings window is closed as well.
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
                    SettingsWindow.current.Activate();
                else if (!accepted)
                    MainWindow.current.CloseSettingsWindow();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }
    }
}
