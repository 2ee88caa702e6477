/*
 * A draggable sound-settings popup. Window_Initialized copies the saved configuration into three
 * flags and a timeout sound index, then mirrors them onto the PickOption controls. Option handlers
 * keep the five timeout sounds mutually exclusive, preview sounds through MainWindow.current, and
 * can open a notifications child window. Confirm writes the values back to AppContext.conf, saves
 * it, and closes both this popup and the settings window. The shared AppContext.ignore_deactivate
 * flag lets deliberate closes and child windows bypass the close-on-deactivate behaviour.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for SoundWindowPro.xaml
    /// </summary>
    public partial class SoundWindowPro : Window
    {
        public static SoundWindowPro current = null;

        public bool timeout_sound = false;
        /// <summary>
        /// Position among the five timeout sound options, also used to index
        /// MainWindow.current.timeoutSounds.
        /// </summary>
        public int timeout_sound_index = 0;
        public bool ticking_sound = false;
        public bool notification_sound = false;

        public SoundWindowPro()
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
            timeout_sound = option_timeout_sound.Checked;
            ticking_sound = option_ticking_sound.Checked;
            notification_sound = option_notifications.Checked;

            AppContext.conf.timeout_sound = timeout_sound;
            // The saved index is the last clicked sound, kept even when the timeout sound is
            // switched off.
            AppContext.conf.timeout_sound_index = timeout_sound_index;
            AppContext.conf.ticking_sound = ticking_sound;
            AppContext.conf.notification_sound = notification_sound;
            AppContext.conf.SaveToFileAsync("");

            AppContext.CloseChild(this);
            // Confirming also closes the settings window behind this popup.
            MainWindow.current.CloseSettingsWindow();
        }

        private void LoadProperties()
        {
            timeout_sound = AppContext.conf.timeout_sound;
            timeout_sound_index = AppContext.conf.timeout_sound_index;
            ticking_sound = AppContext.conf.ticking_sound;
            notification_sound = AppContext.conf.notification_sound;

            // Order matters: entries 0 to 4 are the timeout sound choices, so
            // options[timeout_sound_index] below hits the matching one.
            List<PickOption> options = new List<PickOption>() { option_timeout_sound_0, option_timeout_sound_1, option_timeout_sound_2, option_timeout_sound_3, option_timeout_sound_4, option_timeout_sound, option_ticking_sound, option_notifications };

            foreach (PickOption option in options)
                option.Checked = false;

            option_timeout_sound.Checked = timeout_sound;

            // An index outside 0 to 4 leaves every sound choice unchecked instead of throwing.
            if (timeout_sound_index > -1 && timeout_sound_index < 5)
                options[timeout_sound_index].Checked = true;
            option_notifications.Checked = notification_sound;
            option_ticking_sound.Checked = ticking_sound;


            // The five sound choices are greyed out and unclickable while the timeout sound is
            // off.
            for (int i = 0; i < 5; i++)
            {
                options[i].EnabledX = timeout_sound;
                options[i].IsEnabled = timeout_sound;
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadProperties();
        }

        /// <summary>
        /// Fires for whichever sound choice changed. The sender's position becomes the index and
        /// the other four are unchecked, so clicking the third choice sets the index to 2.
        /// </summary>
        private void sound_ValueChanged(object sender, EventArgs e)
        {
            var sender_option = (PickOption)sender;
            List<PickOption> options = new List<PickOption>() { option_timeout_sound_0, option_timeout_sound_1, option_timeout_sound_2, option_timeout_sound_3, option_timeout_sound_4 };
            for (int i = 0; i < options.Count; i++)
            {
                if (options[i] == sender_option)
                {
                    timeout_sound_index = i;
                    continue;
                }
                options[i].Checked = false;
            }

            // Each selection plays its sound from the start as a preview.
            MainWindow.current.timeoutSounds[timeout_sound_index].Position = TimeSpan.Zero;
            MainWindow.current.timeoutSounds[timeout_sound_index].Play();
        }

        /// <summary>
        /// Toggling the timeout sound enables or disables the five choices and, when it is turned
        /// on, previews the sound at the current index.
        /// </summary>
        private void option_timeout_sound_ValueChanged(object sender, EventArgs e)
        {
            PickOption checkbox = (PickOption)sender;
            List<PickOption> options = new List<PickOption>();
            options.Add(option_timeout_sound_0);
            options.Add(option_timeout_sound_1);
            options.Add(option_timeout_sound_2);
            options.Add(option_timeout_sound_3);
            options.Add(option_timeout_sound_4);

            foreach (PickOption option in options)
            {
                option.EnabledX = checkbox.Checked;
                option.IsEnabled = checkbox.Checked;
            }

            if (checkbox.Checked)
            {
                MainWindow.current.timeoutSounds[timeout_sound_index].Position = TimeSpan.Zero;
                MainWindow.current.timeoutSounds[timeout_sound_index].Play();
            }
        }

        private void option_notifications_ValueChanged(object sender, EventArgs e)
        {
            if (option_notifications.Checked)
            {
                // Set before the child is shown, so the deactivation it causes does not close this
                // popup.
                AppContext.ignore_deactivate = true;
                var nw = new NotificationsWindow(false);
                AppContext.ShowChildWindow(this, nw, 0, false, false).Focus();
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

        private void option_ticking_sound_ValueChanged(object sender, EventArgs e)
        {
            // The tick preview is queued on the current thread's dispatcher rather than played
            // inside the change handler.
            if (((PickOption)sender).Checked)
                System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread).InvokeAsync
                    (() => { MainWindow.current.tickSound.Rewind(); MainWindow.current.tickSound.Play(false); });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        /// <summary>
        /// Losing focus closes the popup unless a deliberate action set the flag, which is cleared
        /// here for the next deactivation.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }
            AppContext.CloseChild(this);

            // If the settings window is open, it is reactivated when the mouse is over it and
            // closed otherwise.
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                    SettingsWindow.current.Activate();
                else
                    MainWindow.current.CloseSettingsWindow();
            }
        }
    }
}
